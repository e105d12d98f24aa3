/*
 * Blends data stored per key pose into the value for the current parameters, as an int, a float or
 * an array of x,y points. Each method asks the PivotManager how many axes lie between keys, has it
 * fill the model context's corner-index table and per-axis weights, and then blends the corners
 * that table names. Counts of four or fewer take unrolled paths. Larger counts build one product
 * weight per corner in a loop. The table and weights belong to the ModelContext, so each call
 * overwrites them, and calls on one context must not overlap.
 */
using System;
using System.Collections.Generic;

namespace live2d
{
    /// <summary>
    /// Blends values stored per key pose by multilinear interpolation over the corners built by
    /// BuildPivotTable. n is the number of pivots lying between keys, giving 2^n corners.
    /// </summary>
    internal class PivotInterpolator
    {
        /// <summary>
        /// values is indexed by flat key-pose index. Each unrolled stage truncates to int, so
        /// results can differ slightly from InterpolateFloat.
        /// </summary>
        internal static int InterpolateInt(ModelContext context, PivotManager pivotManager, bool[] outOfRange, int[] values)
        {
            // The returned count is the number of axes whose value lies between two keys. The
            // corners to blend number 2 to that power, and both the table and the weight array are
            // read up to that size below.
            int interpCount = pivotManager.CalcPivotValues(context, outOfRange);
            // The context buffers are refilled by BuildPivotTable on every call before they are
            // read.
            short[] index1D = context.getPivotTable();
            float[] weights = context.getPivotWeights();
            pivotManager.BuildPivotTable(index1D, weights, interpCount);
            // With no axis between keys, BuildPivotTable leaves a single corner in slot 0.
            if (interpCount <= 0)
            {
                // No pivot is between keys, so the single pose value is returned unchanged.
                return values[index1D[0]];
            }
            if (interpCount == 1)
            {
                // The cast truncates toward zero, so a negative blend is pulled up. For example,
                // v0 = -10, v1 = -20 and t0 = 0.25 give -12.5, which becomes -12.
                int v0 = values[index1D[0]];
                int v1 = values[index1D[1]];
                float t0 = weights[0];
                // Example: v0 = 10, v1 = 20, t0 = 0.25 gives 12.5, which truncates to 12.
                return (int)(v0 + (v1 - v0) * t0);
            }
            if (interpCount == 2)
            {
                int v0 = values[index1D[0]];
                int v1 = values[index1D[1]];
                int v2 = values[index1D[2]];
                int v3 = values[index1D[3]];
                float t0 = weights[0];
                float t1 = weights[1];
                // Corner pairs are blended along the first axis, then the two results along the
                // second.
                int a0 = (int)(v0 + (v1 - v0) * t0);
                // Example: corners 0, 10, 20, 30 with t0 = 0.5 and t1 = 0.25 give a0 = 5 and a1 =
                // 25, then 5 + 20 * 0.25 = 10.
                int a1 = (int)(v2 + (v3 - v2) * t0);
                return (int)(a0 + (a1 - a0) * t1);
            }
            if (interpCount == 3)
            {
                int v0 = values[index1D[0]];
                int v1 = values[index1D[1]];
                int v2 = values[index1D[2]];
                int v3 = values[index1D[3]];
                int v4 = values[index1D[4]];
                int v5 = values[index1D[5]];
                int v6 = values[index1D[6]];
                int v7 = values[index1D[7]];
                float t0 = weights[0];
                float t1 = weights[1];
                float t2 = weights[2];
                // Corners 0 to 3 reduce to b0 and corners 4 to 7 reduce to b1, and t2 then blends
                // between them. Every intermediate value is truncated before the next stage.
                int a0 = (int)(v0 + (v1 - v0) * t0);
                int a1 = (int)(v2 + (v3 - v2) * t0);
                int a2 = (int)(v4 + (v5 - v4) * t0);
                int a3 = (int)(v6 + (v7 - v6) * t0);
                int b0 = (int)(a0 + (a1 - a0) * t1);
                int b1 = (int)(a2 + (a3 - a2) * t1);
                return (int)(b0 + (b1 - b0) * t2);
            }
            if (interpCount == 4)
            {
                int v0 = values[index1D[0]];
                int v1 = values[index1D[1]];
                int v2 = values[index1D[2]];
                int v3 = values[index1D[3]];
                int v4 = values[index1D[4]];
                int v5 = values[index1D[5]];
                int v6 = values[index1D[6]];
                int v7 = values[index1D[7]];
                int v8 = values[index1D[8]];
                int v9 = values[index1D[9]];
                int v10 = values[index1D[10]];
                int v11 = values[index1D[11]];
                int v12 = values[index1D[12]];
                int v13 = values[index1D[13]];
                int v14 = values[index1D[14]];
                int v15 = values[index1D[15]];
                float t0 = weights[0];
                float t1 = weights[1];
                float t2 = weights[2];
                float t3 = weights[3];
                // Each stage halves the count: 16 values become 8 along t0, then 4 along t1, 2
                // along t2 and 1 along t3. Every truncation moves its value by less than one, and
                // these errors carry into the later stages.
                int a0 = (int)(v0 + (v1 - v0) * t0);
                int a1 = (int)(v2 + (v3 - v2) * t0);
                int a2 = (int)(v4 + (v5 - v4) * t0);
                int a3 = (int)(v6 + (v7 - v6) * t0);
                int a4 = (int)(v8 + (v9 - v8) * t0);
                int a5 = (int)(v10 + (v11 - v10) * t0);
                int a6 = (int)(v12 + (v13 - v12) * t0);
                int a7 = (int)(v14 + (v15 - v14) * t0);
                int b0 = (int)(a0 + (a1 - a0) * t1);
                int b1 = (int)(a2 + (a3 - a2) * t1);
                int b2 = (int)(a4 + (a5 - a4) * t1);
                int b3 = (int)(a6 + (a7 - a6) * t1);
                int c0 = (int)(b0 + (b1 - b0) * t2);
                int c1 = (int)(b2 + (b3 - b2) * t2);
                return (int)(c0 + (c1 - c0) * t3);
            }
            // For more than four axes, corner i gets the product over axes j of t_j or 1 - t_j,
            // chosen by bit j of i. The weights sum to 1. Corner 3 with five axes gets t0 * t1 *
            // (1 - t2) * (1 - t3) * (1 - t4).
            int count = 1 << interpCount;
            // With five axes count is 32, and with six it is 64.
            float[] blendWeights = new float[count];
            for (int i = 0; i < count; i++)
            {
                int bits = i;
                float weight = 1f;
                for (int j = 0; j < interpCount; j++)
                {
                    // bits % 2 reads the lowest remaining bit and bits /= 2 shifts the next one
                    // down, so axis j tests bit j of i.
                    weight *= ((bits % 2) == 0) ? (1f - weights[j]) : weights[j];
                    bits /= 2;
                }
                blendWeights[i] = weight;
            }

            float[] sampleValues = new float[count];
            for (int i = 0; i < count; i++)
            {
                // The int values become floats here, so the whole weighted sum runs in float.
                sampleValues[i] = values[index1D[i]];
            }

            float sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += blendWeights[i] * sampleValues[i];
            }
            // Adds 0.5 before truncating, which rounds non-negative sums to nearest. The unrolled
            // branches truncate at every stage instead.
            return (int)(sum + 0.5f);
        }

        /// <summary>
        /// Same corner layout as InterpolateInt, but with float arithmetic and no rounding.
        /// </summary>
        internal static float InterpolateFloat(ModelContext context, PivotManager pivotManager, bool[] outOfRange, float[] values)
        {
            // These are the same steps as in InterpolateInt. Only the arithmetic that follows
            // differs.
            int interpCount = pivotManager.CalcPivotValues(context, outOfRange);
            short[] index1D = context.getPivotTable();
            float[] weights = context.getPivotWeights();
            pivotManager.BuildPivotTable(index1D, weights, interpCount);
            if (interpCount <= 0)
            {
                // values is indexed by flat key-pose index, so its length must cover every index
                // BuildPivotTable can write into the table.
                return values[index1D[0]];
            }

            if (interpCount == 1)
            {
                float v0 = values[index1D[0]];
                float v1 = values[index1D[1]];
                float t0 = weights[0];
                // Example: v0 = 2, v1 = 6 and t0 = 0.25 give 3. No truncation takes place.
                return (v0 + (v1 - v0) * t0);
            }
            if (interpCount == 2)
            {
                float v0 = values[index1D[0]];
                float v1 = values[index1D[1]];
                float v2 = values[index1D[2]];
                float v3 = values[index1D[3]];
                float t0 = weights[0];
                float t1 = weights[1];
                // Blends along t0 within each pair, then along t1. Example: v = 0, 10, 20, 30 with
                // t0 = t1 = 0.5 gives 5 and 25, then 15.
                return (((1f - t1) * (v0 + ((v1 - v0) * t0))) + (t1 * (v2 + ((v3 - v2) * t0))));
            }
            if (interpCount == 3)
            {
                float v0 = values[index1D[0]];
                float v1 = values[index1D[1]];
                float v2 = values[index1D[2]];
                float v3 = values[index1D[3]];
                float v4 = values[index1D[4]];
                float v5 = values[index1D[5]];
                float v6 = values[index1D[6]];
                float v7 = values[index1D[7]];
                float t0 = weights[0];
                float t1 = weights[1];
                float t2 = weights[2];
                // lower covers corners 0 to 3 and upper covers corners 4 to 7. t2 blends between
                // them.
                float lower = ((1f - t1) * (v0 + ((v1 - v0) * t0))) + (t1 * (v2 + ((v3 - v2) * t0)));
                float upper = ((1f - t1) * (v4 + ((v5 - v4) * t0))) + (t1 * (v6 + ((v7 - v6) * t0)));
                return (((1f - t2) * lower) + (t2 * upper));
            }
            if (interpCount == 4)
            {
                float v0 = values[index1D[0]];
                float v1 = values[index1D[1]];
                float v2 = values[index1D[2]];
                float v3 = values[index1D[3]];
                float v4 = values[index1D[4]];
                float v5 = values[index1D[5]];
                float v6 = values[index1D[6]];
                float v7 = values[index1D[7]];
                float v8 = values[index1D[8]];
                float v9 = values[index1D[9]];
                float v10 = values[index1D[10]];
                float v11 = values[index1D[11]];
                float v12 = values[index1D[12]];
                float v13 = values[index1D[13]];
                float v14 = values[index1D[14]];
                float v15 = values[index1D[15]];
                float t0 = weights[0];
                float t1 = weights[1];
                float t2 = weights[2];
                float t3 = weights[3];
                // t3 blends the block built from corners 0 to 7 against the block built from
                // corners 8 to 15, and each block nests as in the three-axis case.
                return (1f - t3) * ((1f - t2) * ((1f - t1) * (v0 + (v1 - v0) * t0) + t1 * (v2 + (v3 - v2) * t0)) + t2 * ((1f - t1) * (v4 + (v5 - v4) * t0) + t1 * (v6 + (v7 - v6) * t0)))
                    + t3 * ((1f - t2) * ((1f - t1) * (v8 + (v9 - v8) * t0) + t1 * (v10 + (v11 - v10) * t0)) + t2 * ((1f - t1) * (v12 + (v13 - v12) * t0) + t1 * (v14 + (v15 - v14) * t0)));
            }
            // Corner weights are built with the same bit rule as in InterpolateInt's general case.
            int count = 1 << interpCount;
            float[] blendWeights = new float[count];
            for (int i = 0; i < count; i++)
            {
                int bits = i;
                float weight = 1f;
                for (int j = 0; j < interpCount; j++)
                {
                    weight *= ((bits % 2) == 0) ? (1f - weights[j]) : weights[j];
                    bits /= 2;
                }
                blendWeights[i] = weight;
            }

            float[] sampleValues = new float[count];
            for (int i = 0; i < count; i++)
            {
                sampleValues[i] = values[index1D[i]];
            }

            float sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += blendWeights[i] * sampleValues[i];
            }
            // The sum is returned as computed, with no rounding and no clamping to a range.
            return sum;
        }

        // Point Interpolate, setPointDAry
        internal static void InterpolateVertices(ModelContext context, PivotManager pivotManager, bool[] outOfRange, int pointCount, List<float[]> pivotPoints, float[] dest, int offset, int stride)
        {
            // Each array in pivotPoints holds one key pose's points as packed x,y pairs. The
            // blended pairs go to dest, starting at offset and spaced stride floats apart.
            // Example: pointCount 3, offset 0 and stride 4 write dest[0], dest[1], dest[4],
            // dest[5], dest[8] and dest[9]. dest must therefore hold at least offset + (pointCount
            // - 1) * stride + 2 floats.
            int interpCount = pivotManager.CalcPivotValues(context, outOfRange);
            short[] index1D = context.getPivotTable();
            float[] factors = context.getPivotWeights();
            pivotManager.BuildPivotTable(index1D, factors, interpCount);
            // x and y are blended separately, so two floats are read per point.
            int valueCount = pointCount * 2;
            int destIndex = offset;

            if (interpCount <= 0)
            {
                // Only one key pose applies here, so its points are copied without blending.
                int pivotNo = index1D[0];
                float[] sourceArray = pivotPoints[pivotNo];
                // A packed layout allows a single bulk copy.
                if ((stride == 2) && (offset == 0))
                {
                    // The destination and the source both need valueCount floats from index 0.
                    Array.Copy(sourceArray, 0, dest, 0, valueCount);
                    return;
                }
                int index = 0;
                // Each pass copies one x,y pair and then moves destIndex by stride. The floats
                // between pairs in dest are left unchanged.
                while (index < valueCount)
                {
                    dest[destIndex] = sourceArray[index++];
                    dest[destIndex + 1] = sourceArray[index++];
                    destIndex += stride;
                }
                return;
            }
            if (interpCount == 1)
            {
                float[] p0 = pivotPoints[index1D[0]];
                float[] p1 = pivotPoints[index1D[1]];
                float t0 = factors[0];
                float inv0 = 1f - t0;
                int k = 0;
                while (k < valueCount)
                {
                    // Example: p0 x = 0, p1 x = 10 and t0 = 0.3 give 0 * 0.7 + 10 * 0.3 = 3.
                    dest[destIndex] = (p0[k] * inv0) + (p1[k] * t0);
                    k++;
                    dest[destIndex + 1] = (p0[k] * inv0) + (p1[k] * t0);
                    k++;
                    destIndex += stride;
                }
                return;
            }
            if (interpCount == 2)
            {
                float[] p0 = pivotPoints[index1D[0]];
                float[] p1 = pivotPoints[index1D[1]];
                float[] p2 = pivotPoints[index1D[2]];
                float[] p3 = pivotPoints[index1D[3]];
                float t0 = factors[0];
                float t1 = factors[1];
                float inv0 = 1f - t0;
                float inv1 = 1f - t1;
                // The corner weights are computed once outside the point loop. Bit 0 of the corner
                // number selects t0 or inv0, and bit 1 selects t1 or inv1. The weights sum to 1.
                float w0 = inv1 * inv0;
                float w1 = inv1 * t0;
                float w2 = t1 * inv0;
                float w3 = t1 * t0;
                int k = 0;
                while (k < valueCount)
                {
                    // Example: with t0 = t1 = 0.5 every weight is 0.25, so the result is the mean
                    // of the four corners.
                    dest[destIndex] = w0 * p0[k] + w1 * p1[k] + w2 * p2[k] + w3 * p3[k];
                    k++;
                    dest[destIndex + 1] = w0 * p0[k] + w1 * p1[k] + w2 * p2[k] + w3 * p3[k];
                    k++;
                    destIndex += stride;
                }
                return;
            }
            if (interpCount == 3)
            {
                float[] p0 = pivotPoints[index1D[0]];
                float[] p1 = pivotPoints[index1D[1]];
                float[] p2 = pivotPoints[index1D[2]];
                float[] p3 = pivotPoints[index1D[3]];
                float[] p4 = pivotPoints[index1D[4]];
                float[] p5 = pivotPoints[index1D[5]];
                float[] p6 = pivotPoints[index1D[6]];
                float[] p7 = pivotPoints[index1D[7]];
                float t0 = factors[0];
                float t1 = factors[1];
                float t2 = factors[2];
                float inv0 = 1f - t0;
                float inv1 = 1f - t1;
                float inv2 = 1f - t2;
                // w_i takes t_j where bit j of i is set, matching the table order from
                // BuildPivotTable.
                float w0 = inv2 * inv1 * inv0;
                float w1 = inv2 * inv1 * t0;
                float w2 = inv2 * t1 * inv0;
                float w3 = inv2 * t1 * t0;
                float w4 = t2 * inv1 * inv0;
                float w5 = t2 * inv1 * t0;
                float w6 = t2 * t1 * inv0;
                float w7 = t2 * t1 * t0;
                int k = 0;
                while (k < valueCount)
                {
                    dest[destIndex] = w0 * p0[k] + w1 * p1[k] + w2 * p2[k] + w3 * p3[k] + w4 * p4[k] + w5 * p5[k] + w6 * p6[k] + w7 * p7[k];
                    k++;
                    dest[destIndex + 1] = w0 * p0[k] + w1 * p1[k] + w2 * p2[k] + w3 * p3[k] + w4 * p4[k] + w5 * p5[k] + w6 * p6[k] + w7 * p7[k];
                    k++;
                    destIndex += stride;
                }
                return;
            }
            if (interpCount == 4)
            {
                float[] p0 = pivotPoints[index1D[0]];
                float[] p1 = pivotPoints[index1D[1]];
                float[] p2 = pivotPoints[index1D[2]];
                float[] p3 = pivotPoints[index1D[3]];
                float[] p4 = pivotPoints[index1D[4]];
                float[] p5 = pivotPoints[index1D[5]];
                float[] p6 = pivotPoints[index1D[6]];
                float[] p7 = pivotPoints[index1D[7]];
                float[] p8 = pivotPoints[index1D[8]];
                float[] p9 = pivotPoints[index1D[9]];
                float[] p10 = pivotPoints[index1D[10]];
                float[] p11 = pivotPoints[index1D[11]];
                float[] p12 = pivotPoints[index1D[12]];
                float[] p13 = pivotPoints[index1D[13]];
                float[] p14 = pivotPoints[index1D[14]];
                float[] p15 = pivotPoints[index1D[15]];
                float t0 = factors[0];
                float t1 = factors[1];
                float t2 = factors[2];
                float t3 = factors[3];
                float inv0 = 1f - t0;
                float inv1 = 1f - t1;
                float inv2 = 1f - t2;
                float inv3 = 1f - t3;
                // Under the same bit rule, corners 8 to 15 all carry t3 and corners 0 to 7 all
                // carry inv3.
                float w0 = inv3 * inv2 * inv1 * inv0;
                float w1 = inv3 * inv2 * inv1 * t0;
                float w2 = inv3 * inv2 * t1 * inv0;
                float w3 = inv3 * inv2 * t1 * t0;
                float w4 = inv3 * t2 * inv1 * inv0;
                float w5 = inv3 * t2 * inv1 * t0;
                float w6 = inv3 * t2 * t1 * inv0;
                float w7 = inv3 * t2 * t1 * t0;
                float w8 = t3 * inv2 * inv1 * inv0;
                float w9 = t3 * inv2 * inv1 * t0;
                float w10 = t3 * inv2 * t1 * inv0;
                float w11 = t3 * inv2 * t1 * t0;
                float w12 = t3 * t2 * inv1 * inv0;
                float w13 = t3 * t2 * inv1 * t0;
                float w14 = t3 * t2 * t1 * inv0;
                float w15 = t3 * t2 * t1 * t0;
                int k = 0;
                while (k < valueCount)
                {
                    // All sixteen corner weights are computed before the loop, so each point costs
                    // sixteen multiply-adds per coordinate.
                    dest[destIndex] = w0 * p0[k] + w1 * p1[k] + w2 * p2[k] + w3 * p3[k] + w4 * p4[k] + w5 * p5[k] + w6 * p6[k] + w7 * p7[k] + w8 * p8[k] + w9 * p9[k] + w10 * p10[k] + w11 * p11[k] + w12 * p12[k] + w13 * p13[k] + w14 * p14[k] + w15 * p15[k];
                    k++;
                    dest[destIndex + 1] = w0 * p0[k] + w1 * p1[k] + w2 * p2[k] + w3 * p3[k] + w4 * p4[k] + w5 * p5[k] + w6 * p6[k] + w7 * p7[k] + w8 * p8[k] + w9 * p9[k] + w10 * p10[k] + w11 * p11[k] + w12 * p12[k] + w13 * p13[k] + w14 * p14[k] + w15 * p15[k];
                    k++;
                    destIndex += stride;
                }
                return;
            }
            int count = 1 << interpCount;
            // For the general case, the 2^n corner weights are built as in InterpolateInt, from
            // the factors written by BuildPivotTable.
            float[] blendWeights = new float[count];
            for (int i = 0; i < count; i++)
            {
                int bits = i;
                float weight = 1f;
                for (int j = 0; j < interpCount; j++)
                {
                    weight *= ((bits % 2) == 0) ? (1f - factors[j]) : factors[j];
                    bits /= 2;
                }
                blendWeights[i] = weight;
            }

            // The corner arrays are gathered once, so the per-point loop avoids repeated table
            // lookups.
            float[][] sources = new float[count][];
            for (int i = 0; i < count; i++)
            {
                sources[i] = pivotPoints[index1D[i]];
            }

            // Each pass writes one x,y pair from k and k + 1.
            for (int k = 0; k < valueCount;) 
            {
                float sumX = 0;
                float sumY = 0;
                // next indexes the y value that follows the x at k in every corner array.
                int next = k + 1;
                for (int i = 0; i < count; i++)
                {
                    sumX += blendWeights[i] * sources[i][k];
                    sumY += blendWeights[i] * sources[i][next];
                }
                // k moves by two only after both sums are done, because next already names the y
                // slot.
                k += 2;
                dest[destIndex] = sumX;
                dest[destIndex + 1] = sumY;
                // stride is added after each pair, as in the unrolled branches, so the output
                // layout is the same for every count.
                destIndex += stride;
            }
        }
    }
}
