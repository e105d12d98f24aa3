/*
 * Reads parameter-driven model data from a BReader and evaluates it every frame: rotation and warp
 * deformers, mesh drawables, a classifier for 2D affine coefficients, an exception wrapper and
 * helpers that gather Unity CombineInstances. Each data class fills its keys in readV2 and creates
 * its per-instance context in init. setupInterpolate then blends the keyed values with the weights
 * that PivotManager picks for the current parameters. setupTransform maps the blended result
 * through the parent object; it finds the parent with getBaseDataIndex and caches the index in the
 * context. Chaining works through transformPoints, so a parent's context must already hold this
 * frame's values before a child calls it. MeshDrawData finally hands its indices, points, UVs,
 * opacity and blend mode to DrawParam.drawTexture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace live2d
{
    internal partial class TransformState : ISerializableV2
    {
        /// <summary>
        /// Translation of the state. RotationDeformer.transformPoints adds it after the scale and
        /// rotation, so it moves the deformer's origin.
        /// </summary>
        internal float OffsetX;
        internal float OffsetY;
        /// <summary>
        /// Scale factors. ScaleX multiplies a point's x input and ScaleY its y input before
        /// rotation, so a value of 1 leaves lengths unchanged.
        /// </summary>
        internal float ScaleX;
        internal float ScaleY;
        /// <summary>
        /// Rotation in degrees. transformPoints converts it with DEG_TO_RAD_F, and setupTransform
        /// subtracts an angle that it converts with RAD_TO_DEG_F.
        /// </summary>
        internal float Rotation;

        /// <summary>
        /// Defaults form the identity transform: no offset, unit scale and no rotation. A fresh
        /// state therefore maps every point onto itself.
        /// </summary>
        internal TransformState()
        {
            OffsetX = 0.000000f;
            OffsetY = 0.000000f;
            ScaleX = 1.000000f;
            ScaleY = 1.000000f;
            Rotation = 0.000000f;
        }

        //initForRead
        public void readV2(BReader br)
        {
            // The five floats are read in a fixed order: offsets, then scales, then rotation.
            // Reordering these reads would shift every field of the stream by one.
            OffsetX = br.readFloat();
            OffsetY = br.readFloat();
            ScaleX = br.readFloat();
            ScaleY = br.readFloat();
            Rotation = br.readFloat();
        }
    }
}

namespace live2d
{
    /// <summary>
    /// Deformer that places child points with an offset, a scale and a rotation blended from keyed
    /// TransformStates. When it has a parent target, its own origin and angle are first carried
    /// through that parent.
    /// </summary>
    internal class RotationDeformer : IBaseData
    {
        /// <summary>
        /// Holds the parameter keys. It decides whether an update is needed and which states and
        /// weights take part in the blend.
        /// </summary>
        private PivotManager pivotManager;
        /// <summary>
        /// Keyed states, indexed by the entries that BuildPivotTable writes into the model's pivot
        /// table.
        /// </summary>
        private List<TransformState> states;

        internal RotationDeformer()
            : base()
        {
        }

        /// <summary>
        /// Scratch arrays shared by every RotationDeformer and reused on each call instead of
        /// allocating. Their contents only matter within a single call.
        /// </summary>
        private static float[] targetPointBuffer = new float[2];
        private static float[] directionBuffer = new float[2];
        private static float[] angleVectorBuffer = new float[2];
        private static float[] lineOriginBuffer = new float[2];
        private static float[] transformedBuffer = new float[2];
        private static float[] offsetPointBuffer = new float[2];

        /// <summary>
        /// One-element out flag passed to CalcPivotValues so it can report that a parameter lies
        /// outside the keyed range.
        /// </summary>
        private static bool[] outsideParamBuffer = new bool[1];

        public override int getType()
        {
            // Type code 1 marks a rotation deformer. setupTransform compares a parent's type
            // against 1 to pick its probe length, and WarpDeformer returns 2.
            return 1;
        }

        //initForRead
        public override void readV2(BReader br)
        {
            // The base data is read first, so the stream order is the base fields, then the pivot
            // manager, then the list of states.
            base.readV2(br);

            pivotManager = (PivotManager)br.readObject();

            // The stream yields a List<object>; each element is cast to TransformState, so a wrong
            // element type throws an InvalidCastException here.
            var list = br.readObject() as List<object>;
            states = new List<TransformState>(list.Count);
            for (int j = 0; j < list.Count; j++)
            {
                states.Add((TransformState)list[j]);
            }
        }

        //--------------------------------------------------------------------
        public override IBaseContext init(ModelContext mdc)
        {
            // resultState always exists and receives the interpolated values.
            RotationDeformerContext pdata = new RotationDeformerContext(this);
            pdata.resultState = new TransformState();

            // transformedState is created only when there is a parent to map through.
            // transformPoints uses its null check to choose between the two states.
            if (needTransform())
            {
                pdata.transformedState = new TransformState();
            }

            return pdata;
        }

        public override void setupInterpolate(ModelContext mdc,
                                              IBaseContext _data)
        {
            RotationDeformerContext pdata = (RotationDeformerContext)_data;

            // When no parameter that affects this deformer changed, the previous resultState is
            // kept as it is.
            if (!pivotManager.NeedsUpdate(mdc))
            {
                return;
            }

            bool[] outside_param = outsideParamBuffer;

            outside_param[0] = false;
            // interpCount is the number of parameters that take part in this blend.
            int interpCount = pivotManager.CalcPivotValues(mdc, outside_param);
            _data.setOutsideParam(outside_param[0]);



            // overwrite preprocessing
            short[] index1D = mdc.getPivotTable();
            float[] weights = mdc.getPivotWeights();
            // BuildPivotTable fills the model-wide pivot table and weights, which are shared
            // scratch buffers, so they are read right after this call.
            pivotManager.BuildPivotTable(index1D, weights, interpCount);

            // interpCount is the number of parameters taking part. index1D holds 2^interpCount state
            // indices and weights one weight per parameter, both filled by BuildPivotTable just
            // above. With interpCount zero or below, the single keyed state is copied unchanged.
            if (interpCount <= 0)
            {
                // copyFrom fills resultState from the keyed state, so later blends never write
                // into a key.
                TransformState col = states[index1D[0]];
                pdata.resultState.copyFrom(col);
            }
            else if (interpCount == 1)
            {
                // Linear blend along one parameter. For example, with OffsetX 0 and 10 and t =
                // 0.3, the result is 0 + (10 - 0) * 0.3 = 3.
                TransformState col1 = states[index1D[0]];
                TransformState col2 = states[index1D[1]];
                float t = weights[0];

                pdata.resultState.OffsetX = col1.OffsetX + (col2.OffsetX - col1.OffsetX) * t;
                pdata.resultState.OffsetY = col1.OffsetY + (col2.OffsetY - col1.OffsetY) * t;
                pdata.resultState.ScaleX = col1.ScaleX + (col2.ScaleX - col1.ScaleX) * t;
                pdata.resultState.ScaleY = col1.ScaleY + (col2.ScaleY - col1.ScaleY) * t;
                pdata.resultState.Rotation = col1.Rotation + (col2.Rotation - col1.Rotation) * t;
            }
            else if (interpCount == 2)
            {
                TransformState col1 = states[index1D[0]];
                TransformState col2 = states[index1D[1]];
                TransformState col3 = states[index1D[2]];
                TransformState col4 = states[index1D[3]];
                float t = weights[0];
                float u = weights[1];

                // Bilinear blend: a and b lerp along the first parameter with t, then the pair is
                // lerped along the second parameter with u. For corner values 0, 10, 20 and 30, t
                // = 0.5 and u = 0.25, this gives a = 5 and b = 25, so the result is 5 + 20 * 0.25
                // = 10.
                float a = col1.OffsetX + (col2.OffsetX - col1.OffsetX) * t;
                float b = col3.OffsetX + (col4.OffsetX - col3.OffsetX) * t;
                pdata.resultState.OffsetX = a + (b - a) * u;

                a = col1.OffsetY + (col2.OffsetY - col1.OffsetY) * t;
                b = col3.OffsetY + (col4.OffsetY - col3.OffsetY) * t;
                pdata.resultState.OffsetY = a + (b - a) * u;

                a = col1.ScaleX + (col2.ScaleX - col1.ScaleX) * t;
                b = col3.ScaleX + (col4.ScaleX - col3.ScaleX) * t;
                pdata.resultState.ScaleX = a + (b - a) * u;

                a = col1.ScaleY + (col2.ScaleY - col1.ScaleY) * t;
                b = col3.ScaleY + (col4.ScaleY - col3.ScaleY) * t;
                pdata.resultState.ScaleY = a + (b - a) * u;

                a = col1.Rotation + (col2.Rotation - col1.Rotation) * t;
                b = col3.Rotation + (col4.Rotation - col3.Rotation) * t;
                pdata.resultState.Rotation = a + (b - a) * u;
            }
            else if (interpCount == 3)
            {
                // Eight corners: entries 0 to 3 form the face where the third parameter is low,
                // and entries 4 to 7 form the face where it is high.
                TransformState col1 = states[index1D[0]];
                TransformState col2 = states[index1D[1]];
                TransformState col3 = states[index1D[2]];
                TransformState col4 = states[index1D[3]];
                TransformState col5 = states[index1D[4]];
                TransformState col6 = states[index1D[5]];
                TransformState col7 = states[index1D[6]];
                TransformState col8 = states[index1D[7]];
                float t = weights[0];
                float u = weights[1];

                float j = weights[2];
                float a = col1.OffsetX + (col2.OffsetX - col1.OffsetX) * t;
                float b = col3.OffsetX + (col4.OffsetX - col3.OffsetX) * t;
                float c = col5.OffsetX + (col6.OffsetX - col5.OffsetX) * t;
                float d = col7.OffsetX + (col8.OffsetX - col7.OffsetX) * t;
                // Each face is blended bilinearly with t and u, and the two faces are mixed with
                // j. For example, face values 4 and 8 with j = 0.25 give 0.75 * 4 + 0.25 * 8 = 5.
                pdata.resultState.OffsetX = (1.0f - j) * (a + (b - a) * u) + j * (c + (d - c) * u);
                a = col1.OffsetY + (col2.OffsetY - col1.OffsetY) * t;
                b = col3.OffsetY + (col4.OffsetY - col3.OffsetY) * t;
                c = col5.OffsetY + (col6.OffsetY - col5.OffsetY) * t;
                d = col7.OffsetY + (col8.OffsetY - col7.OffsetY) * t;
                pdata.resultState.OffsetY = (1.0f - j) * (a + (b - a) * u) + j * (c + (d - c) * u);
                a = col1.ScaleX + (col2.ScaleX - col1.ScaleX) * t;
                b = col3.ScaleX + (col4.ScaleX - col3.ScaleX) * t;
                c = col5.ScaleX + (col6.ScaleX - col5.ScaleX) * t;
                d = col7.ScaleX + (col8.ScaleX - col7.ScaleX) * t;
                pdata.resultState.ScaleX = (1.0f - j) * (a + (b - a) * u) + j * (c + (d - c) * u);
                a = col1.ScaleY + (col2.ScaleY - col1.ScaleY) * t;
                b = col3.ScaleY + (col4.ScaleY - col3.ScaleY) * t;
                c = col5.ScaleY + (col6.ScaleY - col5.ScaleY) * t;
                d = col7.ScaleY + (col8.ScaleY - col7.ScaleY) * t;
                pdata.resultState.ScaleY = (1.0f - j) * (a + (b - a) * u) + j * (c + (d - c) * u);
                a = col1.Rotation + (col2.Rotation - col1.Rotation) * t;
                b = col3.Rotation + (col4.Rotation - col3.Rotation) * t;
                c = col5.Rotation + (col6.Rotation - col5.Rotation) * t;
                d = col7.Rotation + (col8.Rotation - col7.Rotation) * t;
                pdata.resultState.Rotation = (1.0f - j) * (a + (b - a) * u) + j * (c + (d - c) * u);

            }
            else if (interpCount == 4)
            {
                // Sixteen corners: k selects between the two eight-corner halves, 1 to 8 and 9 to
                // g, and each half is blended the same way as the three-parameter case.
                TransformState col1 = states[index1D[0]];
                TransformState col2 = states[index1D[1]];
                TransformState col3 = states[index1D[2]];
                TransformState col4 = states[index1D[3]];
                TransformState col5 = states[index1D[4]];
                TransformState col6 = states[index1D[5]];
                TransformState col7 = states[index1D[6]];
                TransformState col8 = states[index1D[7]];
                TransformState col9 = states[index1D[8]];
                TransformState cola = states[index1D[9]];
                TransformState colb = states[index1D[10]];
                TransformState colc = states[index1D[11]];
                TransformState cold = states[index1D[12]];
                TransformState cole = states[index1D[13]];
                TransformState colf = states[index1D[14]];
                TransformState colg = states[index1D[15]];
                float t = weights[0];
                float u = weights[1];

                float j = weights[2];
                float k = weights[3];
                float a = col1.OffsetX + (col2.OffsetX - col1.OffsetX) * t;
                float b = col3.OffsetX + (col4.OffsetX - col3.OffsetX) * t;
                float c = col5.OffsetX + (col6.OffsetX - col5.OffsetX) * t;
                float d = col7.OffsetX + (col8.OffsetX - col7.OffsetX) * t;
                float e = col9.OffsetX + (cola.OffsetX - col9.OffsetX) * t;
                float f = colb.OffsetX + (colc.OffsetX - colb.OffsetX) * t;
                float g = cold.OffsetX + (cole.OffsetX - cold.OffsetX) * t;
                float h1 = colf.OffsetX + (colg.OffsetX - colf.OffsetX) * t;
                // Same nesting one level deeper: t blends within pairs, u between pairs, j between
                // faces and k between the two cubes.
                pdata.resultState.OffsetX = (1.0f - k) * ((1.0f - j) * (a + (b - a) * u) + j * (c + (d - c) * u)) + k * ((1.0f - j) * (e + (f - e) * u) + j * (g + (h1 - g) * u));


                a = col1.OffsetY + (col2.OffsetY - col1.OffsetY) * t;
                b = col3.OffsetY + (col4.OffsetY - col3.OffsetY) * t;
                c = col5.OffsetY + (col6.OffsetY - col5.OffsetY) * t;
                d = col7.OffsetY + (col8.OffsetY - col7.OffsetY) * t;
                e = col9.OffsetY + (cola.OffsetY - col9.OffsetY) * t;
                f = colb.OffsetY + (colc.OffsetY - colb.OffsetY) * t;
                g = cold.OffsetY + (cole.OffsetY - cold.OffsetY) * t;
                h1 = colf.OffsetY + (colg.OffsetY - colf.OffsetY) * t;
                pdata.resultState.OffsetY = (1.0f - k) * ((1.0f - j) * (a + (b - a) * u) + j * (c + (d - c) * u)) + k * ((1.0f - j) * (e + (f - e) * u) + j * (g + (h1 - g) * u));

                a = col1.ScaleX + (col2.ScaleX - col1.ScaleX) * t;
                b = col3.ScaleX + (col4.ScaleX - col3.ScaleX) * t;
                c = col5.ScaleX + (col6.ScaleX - col5.ScaleX) * t;
                d = col7.ScaleX + (col8.ScaleX - col7.ScaleX) * t;
                e = col9.ScaleX + (cola.ScaleX - col9.ScaleX) * t;
                f = colb.ScaleX + (colc.ScaleX - colb.ScaleX) * t;
                g = cold.ScaleX + (cole.ScaleX - cold.ScaleX) * t;
                h1 = colf.ScaleX + (colg.ScaleX - colf.ScaleX) * t;
                pdata.resultState.ScaleX = (1.0f - k) * ((1.0f - j) * (a + (b - a) * u) + j * (c + (d - c) * u)) + k * ((1.0f - j) * (e + (f - e) * u) + j * (g + (h1 - g) * u));

                a = col1.ScaleY + (col2.ScaleY - col1.ScaleY) * t;
                b = col3.ScaleY + (col4.ScaleY - col3.ScaleY) * t;
                c = col5.ScaleY + (col6.ScaleY - col5.ScaleY) * t;
                d = col7.ScaleY + (col8.ScaleY - col7.ScaleY) * t;
                e = col9.ScaleY + (cola.ScaleY - col9.ScaleY) * t;
                f = colb.ScaleY + (colc.ScaleY - colb.ScaleY) * t;
                g = cold.ScaleY + (cole.ScaleY - cold.ScaleY) * t;
                h1 = colf.ScaleY + (colg.ScaleY - colf.ScaleY) * t;
                pdata.resultState.ScaleY = (1.0f - k) * ((1.0f - j) * (a + (b - a) * u) + j * (c + (d - c) * u)) + k * ((1.0f - j) * (e + (f - e) * u) + j * (g + (h1 - g) * u));

                a = col1.Rotation + (col2.Rotation - col1.Rotation) * t;
                b = col3.Rotation + (col4.Rotation - col3.Rotation) * t;
                c = col5.Rotation + (col6.Rotation - col5.Rotation) * t;
                d = col7.Rotation + (col8.Rotation - col7.Rotation) * t;
                e = col9.Rotation + (cola.Rotation - col9.Rotation) * t;
                f = colb.Rotation + (colc.Rotation - colb.Rotation) * t;
                g = cold.Rotation + (cole.Rotation - cold.Rotation) * t;
                h1 = colf.Rotation + (colg.Rotation - colf.Rotation) * t;
                pdata.resultState.Rotation = (1.0f - k) * ((1.0f - j) * (a + (b - a) * u) + j * (c + (d - c) * u)) + k * ((1.0f - j) * (e + (f - e) * u) + j * (g + (h1 - g) * u));
            }
            else
            {
                // For five or more parameters, every corner weight is computed explicitly. With
                // interpCount 5, num is 32, so 32 states are read from index1D.
                int num = (int)Math.Pow(2.0, interpCount);
                float[] t = new float[num];

                int j1;
                for (j1 = 0; j1 < num; j1++)
                {
                    int k = j1;
                    float r = 1.000000f;

                    // Bit l of the corner index takes weights[l] when set and 1 - weights[l] when
                    // clear, so the weights of all 2^interpCount corners sum to 1. With interpCount
                    // 5, corner 5 (binary 00101) gets weights[0] * (1 - weights[1]) * weights[2] *
                    // (1 - weights[3]) * (1 - weights[4]).
                    for (int l = 0; l < interpCount; l++)
                    {
                        r *= (k % 2 == 0) ? 1.0f - weights[l]
                              : weights[l];
                        k /= 2;
                    }
                    // t[j1] is the weight of corner j1, and the corners are matched to states
                    // below in the same order.
                    t[j1] = r;
                }

                // col lists the states in corner order, matching the weights array t.
                TransformState[] col = new TransformState[num];
                int l1;
                for (l1 = 0; l1 < num; l1++)
                {
                    col[l1] = states[index1D[l1]];
                }


                // Each field is the weighted sum over all corners. Because the weights sum to 1,
                // equal keys give back that same value.
                float offsetX = 0;
                float offsetY = 0;
                float scaleX = 0;
                float scaleY = 0;
                float rotation = 0;

                for (j1 = 0; j1 < num; j1++)
                {
                    offsetX += t[j1] * col[j1].OffsetX;
                    offsetY += t[j1] * col[j1].OffsetY;
                    scaleX += t[j1] * col[j1].ScaleX;
                    scaleY += t[j1] * col[j1].ScaleY;
                    rotation += t[j1] * col[j1].Rotation;
                }

                // The accumulated sums replace every field of resultState at once.
                pdata.resultState.OffsetX = offsetX;
                pdata.resultState.OffsetY = offsetY;
                pdata.resultState.ScaleX = scaleX;
                pdata.resultState.ScaleY = scaleY;
                pdata.resultState.Rotation = rotation;
            }
        }

        //--------------------------------------------------------------------
        public override void setupTransform(ModelContext mdc,
                                            IBaseContext _data)
        {
            RotationDeformerContext pdata = (RotationDeformerContext)_data;
            // Available by default. Each failure path below clears the flag again before
            // returning.
            pdata.setAvailable(true);

            // ------ 座標変換 ------
            if (needTransform())
            {
                BaseDataID target_id = getTargetBaseDataID();

                // -2 means the parent has not been looked up yet. The lookup runs once, and its
                // result, including a negative one, is cached in the context.
                if (pdata.targetIndex == -2)
                {
                    pdata.targetIndex = mdc.getBaseDataIndex(target_id);
                }

                // A negative index means the parent was not found, so the deformer is marked
                // unavailable and transformedState keeps its previous values.
                if (pdata.targetIndex < 0)
                {
                    pdata.setAvailable(false);
                    return;
                }

                // A null parent falls to the else branch and also leaves the deformer unavailable.
                IBaseData tbase = mdc.getBaseData(pdata.targetIndex);
                if (tbase != null)
                {
                    IBaseContext tbdata = mdc.getBaseContext(pdata.targetIndex);
                    float[] target_pt = targetPointBuffer;

                    target_pt[0] = pdata.resultState.OffsetX;
                    target_pt[1] = pdata.resultState.OffsetY;

                    // Probe direction in local space that points toward negative y; it measures
                    // how much the parent turns this deformer.
                    float[] p = directionBuffer;
                    p[0] = 0f;
                    p[1] = -0.1f;

                    // A parent rotation deformer (type 1) gets the longer probe of -10; any other
                    // parent type gets -0.1.
                    int targettype = tbdata.getSrcPtr().getType();
                    if (targettype == 1)
                    {
                        p[1] = -10f;
                    }
                    else
                    {
                        p[1] = -0.1f;
                    }

                    float[] a = angleVectorBuffer;
                    // a receives where the parent maps the probe direction, taken around the still
                    // untransformed origin in target_pt.
                    CalcDirectionOnDst(mdc, tbase, tbdata, target_pt, p, a);
                    // d is the signed angle from the local probe p to its mapped direction a. It
                    // is converted with RAD_TO_DEG_F and subtracted from the blended rotation.
                    float d = (float)UtMath.getAngleNotAbs(p, a);

                    // target_pt is mapped in place here, so it has to come after
                    // CalcDirectionOnDst, which still needs the local origin.
                    tbase.transformPoints(mdc, tbdata, target_pt, target_pt, 1, 0, 2);

                    pdata.transformedState.OffsetX = target_pt[0];
                    pdata.transformedState.OffsetY = target_pt[1];
                    pdata.transformedState.ScaleX = pdata.resultState.ScaleX;
                    pdata.transformedState.ScaleY = pdata.resultState.ScaleY;

                    // The parent's turn is folded into the rotation, and scale passes through
                    // unchanged. For example, a blended rotation of 30 and a d of -pi/2 give 30 +
                    // 90 = 120.
                    pdata.transformedState.Rotation = pdata.resultState.Rotation - d * UtMath.RAD_TO_DEG_F;

                    // Availability follows the parent, so an unavailable parent makes this
                    // deformer unavailable too.
                    pdata.setAvailable(tbdata.isAvailable());
                }
                else
                {
                    pdata.setAvailable(false);
                }
            }
        }

        //--------------------------------------------------------------------
        public override void transformPoints(ModelContext mdc,
                                             IBaseContext _data,
                                             float[] src,
                                             float[] dst,
                                             int numPoint,
                                             int pt_offset,
                                             int pt_step)
        {
            RotationDeformerContext pdata = (RotationDeformerContext)_data;
            // When there is a parent, the parent-mapped state is used; otherwise the blended local
            // state is used.
            TransformState state = (pdata.transformedState != null) ? pdata.transformedState : pdata.resultState;

            // Rotation is stored in degrees and converted to radians for Math.Sin and Math.Cos.
            float sinValue = (float)Math.Sin(UtMath.DEG_TO_RAD_F * state.Rotation);
            float cosValue = (float)Math.Cos(UtMath.DEG_TO_RAD_F * state.Rotation);

            // Matrix columns: the x input is scaled by ScaleX and the y input by ScaleY, then both
            // are rotated. With Rotation 90 and unit scale, (1, 0) maps to about (0, 1) before the
            // offset is added.
            float m00 = cosValue * state.ScaleX;
            float m01 = -sinValue * state.ScaleY;
            float m10 = sinValue * state.ScaleX;
            float m11 = cosValue * state.ScaleY;
            float tx = state.OffsetX;
            float ty = state.OffsetY;

            {// transform points
                float xs, ys;
                // Points are x, y pairs starting at pt_offset and spaced pt_step floats apart; the
                // loop stops once the index reaches numPoint * pt_step.
                int max = numPoint * pt_step;
                int i = pt_offset;
                for (; i < max; i += pt_step)
                {
                    xs = src[i];
                    ys = src[i + 1];
                    // src and dst may be the same array, because xs and ys are read before either
                    // output element is written.
                    dst[i] = m00 * xs + m01 * ys + tx;
                    dst[i + 1] = m10 * xs + m11 * ys + ty;
                }
            }
        }

        // 角度の計算
        // Calculation of the angle 
        private void CalcDirectionOnDst(ModelContext mdc,
                        IBaseData targetBase,
                        IBaseContext targetContext,
                        float[] srcPoint,
                        float[] direction,
                        float[] result)
        {
            // lineOrg is the parent-mapped position of srcPoint; every probe is measured from it.
            float[] lineOrg = lineOriginBuffer;
            lineOrg[0] = srcPoint[0];
            lineOrg[1] = srcPoint[1];

            // The parent maps the copy in place, so srcPoint itself is left untouched for the
            // probes below.
            targetBase.transformPoints(mdc, targetContext, lineOrg, lineOrg, 1, 0, 2);//org is world-position of srcPoint[]
            float[] trans_r = transformedBuffer;
            float[] local_add_p = offsetPointBuffer;

            // Calculation from the location of the parent, the calculation of the angle
            int add_loop_max = 10;
            // The probe length starts at 1 and shrinks tenfold per round, through 1, 0.1 and so on
            // down to 1e-9 over the 10 rounds.
            float add_len = 1;
            for (int i = 0; i < add_loop_max; i++)
            {
                // Forward probe: srcPoint + add_len * direction is mapped through the parent and
                // taken relative to lineOrg.
                local_add_p[0] = srcPoint[0] + add_len * direction[0];
                local_add_p[1] = srcPoint[1] + add_len * direction[1];

                targetBase.transformPoints(mdc, targetContext, local_add_p, trans_r, 1, 0, 2);
                trans_r[0] = trans_r[0] - lineOrg[0];
                trans_r[1] = trans_r[1] - lineOrg[1];

                // The first probe that moves away from lineOrg gives the direction. If every probe
                // maps onto lineOrg, result is not written.
                if (trans_r[0] != 0 || trans_r[1] != 0)
                {
                    result[0] = trans_r[0];
                    result[1] = trans_r[1];
                    return;
                }

                // Backward probe, tried when the forward probe maps onto lineOrg.
                local_add_p[0] = srcPoint[0] - add_len * direction[0];
                local_add_p[1] = srcPoint[1] - add_len * direction[1];

                targetBase.transformPoints(mdc, targetContext, local_add_p, trans_r, 1, 0, 2);
                trans_r[0] = trans_r[0] - lineOrg[0];
                trans_r[1] = trans_r[1] - lineOrg[1];

                if (trans_r[0] != 0 || trans_r[1] != 0)
                {
                    // The backward offset is negated, so result still points along +direction.
                    trans_r[0] = -trans_r[0];
                    trans_r[1] = -trans_r[1];
                    result[0] = trans_r[0];
                    result[1] = trans_r[1];
                    return;
                }

                // A shorter probe is tried next, for a parent that maps the longer offsets onto
                // lineOrg.
                add_len *= 0.1f;
            }
        }

    }
    //--------------------------------------------------------------------
    internal class RotationDeformerContext : IBaseContext
    {
        /// <summary>
        /// Blended local state, written by setupInterpolate.
        /// </summary>
        internal TransformState resultState;
        /// <summary>
        /// Parent-mapped state. It is null when the deformer has no parent to map through.
        /// </summary>
        internal TransformState transformedState;
        /// <summary>
        /// -2 means the parent has not been looked up yet; any other negative value means the
        /// lookup failed.
        /// </summary>
        internal int targetIndex = -2;

        internal RotationDeformerContext(RotationDeformer owner)
            : base(owner)
        {
        }
    }
}

// ワープデフォーマー情報 - Warp deformer information 
namespace live2d
{
    /// <summary>
    /// Deformer that maps normalized 0..1 coordinates onto a grid of control points. Each grid cell
    /// is split into two triangles for interpolation.
    /// </summary>
    internal class WarpDeformer : IBaseData
    {
        private static bool[] outsideParamBuffer = new bool[1];

        /// <summary>
        /// Number of cells per row and per column. The grid therefore holds (columnCount + 1) *
        /// (rowCount + 1) control points.
        /// </summary>
        private int columnCount;
        private int rowCount;

        private PivotManager pivotManager;

        /// <summary>
        /// Keyed control-point arrays of x, y pairs, one per key and blended by PivotInterpolator.
        /// </summary>
        private List<float[]> pointKeys;


        internal WarpDeformer()
            : base()
        {
        }

        //initForRead
        public override void readV2(BReader br)
        {
            base.readV2(br);

            // rowCount is read before columnCount, and the order of these reads must match the
            // stream.
            rowCount = br.readInt();
            columnCount = br.readInt();
            pivotManager = (PivotManager)br.readObject();

            var list = br.readObject() as List<object>;
            pointKeys = new List<float[]>(list.Count);
            for (int j = 0; j < list.Count; j++)
            {
                pointKeys.Add((float[])list[j]);
            }
        }

        //--------------------------------------------------------------------
        public override IBaseContext init(ModelContext mdc)
        {
            WarpDeformerContext warp = new WarpDeformerContext(this);

            // For example, columnCount 4 and rowCount 3 give 5 * 4 = 20 points, stored in arrays
            // of 40 floats.
            int num = (columnCount + 1) * (rowCount + 1);

            if (warp.basePoints != null)
            {
                warp.basePoints = null;
            }
            // basePoints receives the blended control points in local space.
            warp.basePoints = new float[num * 2];

            if (warp.transformedPoints != null)
            {
                warp.transformedPoints = null;
            }

            // transformedPoints exists only when there is a parent, and transformPoints uses its
            // null check to choose the grid.
            if (needTransform())
            {
                warp.transformedPoints = new float[num * 2];
            }
            else
            {
                warp.transformedPoints = null;
            }

            return warp;

        }

        public override void setupInterpolate(ModelContext mdc, IBaseContext _data)
        {
            WarpDeformerContext warp = (WarpDeformerContext)_data;

            // When no bound parameter changed, the previously blended basePoints stay in place.
            if (!pivotManager.NeedsUpdate(mdc))
            {
                return;
            }

            int num = GetPointCount();
            bool[] isout = outsideParamBuffer;

            isout[0] = false;

            // Blends the keyed control points into basePoints as x, y pairs starting at 0 with
            // stride 2, and records in isout whether a parameter is out of range.
            PivotInterpolator.InterpolateVertices(mdc, pivotManager, isout, num, this.pointKeys, warp.basePoints, 0, 2);
            _data.setOutsideParam(isout[0]);
        }

        //--------------------------------------------------------------------
        public override void setupTransform(ModelContext mdc,
                                            IBaseContext _data)
        {
            WarpDeformerContext warp = (WarpDeformerContext)_data;
            warp.setAvailable(true);

            // ------ 座標変換 coordinate transformation ------
            if (needTransform())
            {
                // Parent lookup runs once and is cached in targetIndex. -2 means not looked up
                // yet, and a negative result leaves the warp unavailable.
                BaseDataID target_baseDataID = getTargetBaseDataID();

                if (warp.targetIndex == -2)
                {
                    warp.targetIndex = mdc.getBaseDataIndex(target_baseDataID);
                }

                if (warp.targetIndex < 0)
                {
                    warp.setAvailable(false);
                    return;
                }

                IBaseData tbase = mdc.getBaseData(warp.targetIndex);
                IBaseContext tbdata = mdc.getBaseContext(warp.targetIndex);

                // The parent must exist and be available; otherwise the warp becomes unavailable
                // and transformedPoints keeps its previous values.
                if (tbase != null && tbdata.isAvailable())
                {
                    // Every control point is carried through the parent, so the grid is then
                    // expressed in the parent's output space.
                    tbase.transformPoints(mdc,
                                          tbdata,
                                          warp.basePoints,
                                          warp.transformedPoints, GetPointCount(),
                                          0,
                                          2);
                    warp.setAvailable(true);
                }
                else
                {
                    warp.setAvailable(false);
                    return;
                }
            }
        }

        //--------------------------------------------------------------------
        public override void transformPoints(ModelContext mdc,
                                             IBaseContext _data,
                                             float[] src,
                                             float[] dst,
                                             int numPoint,
                                             int pt_offset,
                                             int pt_step)
        {
            WarpDeformerContext warp = (WarpDeformerContext)_data;

            float xNormalized_01, yNormalized_01;

            int div_x = columnCount;
            int div_y = rowCount;

            int max = numPoint * pt_step;
            int i_pt, u, v;
            float r_sx, r_sy;

            // Uses the parent-mapped grid when there is one, otherwise the local grid.
            float[] U = ((warp.transformedPoints != null) ? warp.transformedPoints : warp.basePoints);

            for (int i = pt_offset; i < max; i += pt_step)
            {
                // xNormalized_01: The 0 <= xNormalized_01 <= 1 in terms of normalized of the src[i]
                // yNormalized_01: The 0 <= yNormalized_01 <= 1 in terms of normalized of the src[i+1]
                xNormalized_01 = src[i];
                // src[i] and src[i + 1] are taken as normalized coordinates across the grid.
                yNormalized_01 = src[i + 1];

                // If we over the range bounds, align to the bound  
                if (xNormalized_01 < 0)
                    xNormalized_01 = 0;
                else if (xNormalized_01 > 1)
                    xNormalized_01 = 1;

                // Clamping keeps every point on the grid's border or inside it.
                if (yNormalized_01 < 0)
                    yNormalized_01 = 0;
                else if (yNormalized_01 > 1)
                    yNormalized_01 = 1;

                // xNormalized_01, yNormalized_01 = 0..1
                // Which position of the normalized location field is?  
                xNormalized_01 *= div_x;
                yNormalized_01 *= div_y;
                // The integer parts pick the cell: i_pt is the column and u is the row.
                i_pt = (int)xNormalized_01;
                u = (int)yNormalized_01;

                // This is to prevent the fields in the range.
                if (i_pt > div_x - 1)
                {
                    // A coordinate of exactly 1 would select a cell past the last one. It is moved
                    // into the last cell, where its fraction becomes 1.
                    i_pt = div_x - 1;
                }
                if (u > div_y - 1)
                {
                    u = div_y - 1;
                }

                // The fractional position inside the cell, each component in 0..1.
                r_sx = xNormalized_01 - i_pt;
                r_sy = yNormalized_01 - u;

                // Index of the cell's top-left control point in the x, y array; rows hold div_x +
                // 1 points. For example, with div_x 2, cell (1, 0) starts at index 2.
                v = 2 * ((i_pt) + (u) * (div_x + 1));

                // The diagonal r_sx + r_sy = 1 splits the cell. Below it, the lower triangle of
                // the corners (0,0), (1,0) and (0,1) is used with barycentric weights.
                if (r_sx + r_sy < 1f)
                {
                    dst[i] = U[v] * (1 - r_sx - r_sy)
                          + U[v + 2] * r_sx
                          + U[v + 2 * (div_x + 1)] * r_sy;
                    dst[i + 1] = U[v + 1] * (1 - r_sx - r_sy)
                          + U[v + 3] * r_sx
                          + U[v + 2 * (div_x + 1) + 1] * r_sy;
                }
                else
                {
                    // On or above the diagonal, the triangle (1,1), (0,1), (1,0) is used. For
                    // example, with div_x 2, src (0.75, 0.25) and div_y 2, the fractions are 0.5
                    // and 0.5, so the weights are 0 for (1,1) and 0.5 each for the other two
                    // corners.
                    dst[i] = U[v + 2 * (div_x + 1) + 2] * (r_sx - 1 + r_sy)
                          + U[v + 2 * (div_x + 1)] * (1 - r_sx)
                          + U[v + 2] * (1 - r_sy);
                    dst[i + 1] = U[v + 2 * (div_x + 1) + 3] * (r_sx - 1 + r_sy)
                          + U[v + 2 * (div_x + 1) + 1] * (1 - r_sx)
                          + U[v + 3] * (1 - r_sy);
                }
            }
        }

        public int GetPointCount()
        {
            // Matches the size used in init and the point count passed to interpolation and to the
            // parent transform.
            return (columnCount + 1) * (rowCount + 1);
        }

        public override int getType()
        {
            // Type code 2 marks a warp deformer; a rotation deformer's setupTransform gives it the
            // short probe.
            return 2;
        }

        internal class WarpDeformerContext : IBaseContext
        {
            /// <summary>
            /// -2 means the parent has not been looked up yet.
            /// </summary>
            internal int targetIndex = -2;

            internal float[] basePoints;
            internal float[] transformedPoints;

            internal WarpDeformerContext(WarpDeformer owner)
                : base(owner)
            {
            }
        }
    }
}

// ディスプレイアフェイン情報 - Display Affine Info
namespace live2d
{
    //--------------------------------------------------------------------
    //* DAAffine parameters      
    internal class TransformModeResolver
    {
        // types
        private const int StateUnknown = -1;

        /// <summary>
        /// State codes for the unit-scale flag. Resolve stores 0, 1 or -1 in unitScaleState.
        /// </summary>
        private const int StateNo = 0;

        private const int StateYes = 1;


        // transform types:
        private const int TransformIdentity = 0;
        /// <summary>
        /// The transform codes add 1 whenever there is translation: 0 means identity, 1 translate,
        /// 2 scale, 3 scale with translate, 4 and 5 the zero-scale skew case, and 6 and 7 the
        /// general case.
        /// </summary>
        private const int TransformTranslate = 1;
        private const int TransformScale = 2;
        private const int TransformGeneral = 4;

        /// <summary>
        /// The four linear coefficients and the translation start as the identity. The constructor
        /// overwrites all of them.
        /// </summary>
        private float scaleX = 1f;
        private float skewX = 0f;

        private float skewY = 0f;
        private float scaleY = 1f;

        private float translateX = 0f;
        private float translateY = 0f;

        // transform state information
        private int transformType;
        /// <summary>
        /// 0 for identity, 1 for translation only, and -1 once any scale or skew is present.
        /// </summary>
        private int unitScaleState;

        //--------------------------------------------------------------------
        internal TransformModeResolver(float scaleX,
                   float skewX,
                   float skewY,
                   float scaleY,
                   float originX,
                   float originY)
        {
            // originX and originY become the translation terms.
            this.scaleX = scaleX;
            this.skewX = skewX;

            this.skewY = skewY;
            this.scaleY = scaleY;

            translateX = originX;
            translateY = originY;

            // The type is classified immediately, so transformType matches the coefficients from
            // construction on.
            Resolve();
        }

        //--------------------------------------------------------------------
        internal void Resolve()
        {
            // is it need any transform?
            if (skewY == 0 && skewX == 0)
            {
                // id type of transform
                if (scaleX == 1 && scaleY == 1)
                {
                    /* the identity transform */
                    if (translateX == 0 && translateY == 0)
                    {
                        /* do nothing */
                        transformType = TransformIdentity;
                        // The comparisons are exact float equality, so a scale of 1.0000001
                        // already counts as a scale.
                        unitScaleState = 0;
                    }
                    else
                    {
                        /* translation only */
                        transformType = TransformTranslate;
                        unitScaleState = 1;
                    }
                }
                else
                {
                    /* scale require */
                    if (translateX == 0 && translateY == 0)
                    {
                        /* scale only */
                        transformType = TransformScale;
                        unitScaleState = -1;
                    }
                    else
                    {
                        /* translation and scale */
                        transformType = 3;
                        // Code 3 combines scale (2) and translation (1).
                        unitScaleState = -1;
                    }
                }
                return;
            }

            // skew and rotate CCW 90
            {
                // Reached only with a nonzero skew. Both scales exactly 0 select code 4, or 5 with
                // translation; for example, scaleX 0, skewX -1, skewY 1 and scaleY 0 give 4.
                if (scaleX == 0 && scaleY == 0)
                {
                    if (translateX == 0 && translateY == 0)
                    {
                        // no translate
                        transformType = TransformGeneral;
                        unitScaleState = -1;
                    }
                    else
                    {
                        // translate involved
                        transformType = 5;
                        unitScaleState = -1;
                    }
                    return;
                }
            }

            // affine transform require
            {
                // Any remaining mix of skew and nonzero scale is the general case: 6 without
                // translation and 7 with it.
                if (translateX == 0 && translateY == 0)
                {
                    // not translate
                    transformType = 6;
                    unitScaleState = -1;
                }
                else
                {
                    // translate involved
                    transformType = 7;
                    unitScaleState = -1;
                }
                return;
            }
        }

    }
}

// メッシュデータ情報 Mesh data information
namespace live2d
{
        // メッシュ情報 Mesh information
    internal abstract class DrawDataBase : IDrawData, ISerializableV2
    {
        /// <summary>
        /// Marks a context whose parent has not been looked up yet.
        /// </summary>
        internal const int UnsetIndex = -2;

        /// <summary>
        /// Starting value of both ends of the shared draw-order key range.
        /// </summary>
        internal const int DefaultRange = 500;

        internal const int FormatVersion2 = 2;

        internal const int FormatVersion3 = 3;

        internal const int FormatVersion4 = 4;

        /// <summary>
        /// drawDataId names this drawable in errors and in DrawParam; targetBaseId names the parent
        /// it is mapped through.
        /// </summary>
        protected DrawDataID drawDataId;
        protected BaseDataID targetBaseId;

        /// <summary>
        /// drawOrderKeys and opacityKeys hold one value per key of paramBinding and are
        /// interpolated each frame.
        /// </summary>
        protected int drawOrder;
        protected int[] drawOrderKeys;

        protected float[] opacityKeys;
        protected PivotManager paramBinding;

        /// <summary>
        /// Shared by every drawable: the lowest and highest draw-order keys read so far, each
        /// starting at 500.
        /// </summary>
        private static int minKeyValue = DefaultRange;
        private static int maxKeyValue = DefaultRange;

        internal DrawDataBase()
        {
        }

        //
        // Serialize
        public virtual void readV2(BReader br)
        {
            // Stream order: drawable id, parent id, parameter binding, base draw order, draw-order
            // keys and opacity keys.
            drawDataId = (DrawDataID)br.readObject();
            targetBaseId = (BaseDataID)br.readObject();
            paramBinding = (PivotManager)br.readObject();

            drawOrder = br.readInt();
            drawOrderKeys = br.readArrayInt();
            opacityKeys = br.readArrayFloat();

            // Every drawable read widens the shared draw-order key range.
            UpdateKeyRange(drawOrderKeys);
        }

        //---------------------------------------------------------------------------
        // * Display data initialization
        public abstract IDrawContext init(ModelContext mdc);

        public virtual void setupInterpolate(ModelContext mdc, IDrawContext _cdata)
        {
            _cdata.paramOutside[0] = false;
            // Draw order is interpolated first, and the same call sets paramOutside, which the
            // opacity check below and the subclasses read.
            _cdata.interpolatedDrawOrder = PivotInterpolator.InterpolateInt(mdc, paramBinding, _cdata.paramOutside, drawOrderKeys);

            // When the parameters fall outside the keyed range and Live2D.updateOpacityOutsideKeys is
            // false, opacity keeps its previous value while the draw order is still updated.
            if (!Live2D.updateOpacityOutsideKeys && _cdata.paramOutside[0])
            {
                return;
            }

            _cdata.interpolatedOpacity = PivotInterpolator.InterpolateFloat(mdc, paramBinding, _cdata.paramOutside, opacityKeys);
        }

        public DrawDataID getDrawDataID()
        {
            return drawDataId;
        }

        public float getOpacity(ModelContext mdc, IDrawContext cdata)
        {
            // Returns the value stored by the last setupInterpolate; mdc is not used.
            return cdata.interpolatedOpacity;
        }

        public int getDrawOrder(ModelContext mdc, IDrawContext cdata)
        {
            return cdata.interpolatedDrawOrder;
        }

        public static void UpdateKeyRange(int[] a)
        {
            // Widens the shared range to include each key. For example, keys {300, 700} starting
            // from 500 give a min of 300 and a max of 700.
            for (int i = a.Length - 1; i >= 0; --i)
            {
                int nv = a[i];

                if (nv < minKeyValue)
                {
                    minKeyValue = nv;
                }
                else if (nv > maxKeyValue)
                {
                    maxKeyValue = nv;
                }
            }
        }

        //--------------------------------------------------------------------
        // * coordinate transformation
        //--------------------------------------------------------------------
        public BaseDataID getTargetBaseDataID()
        {
            return targetBaseId;
        }

        public bool needTransform()
        {
            // Mapping is needed only when a parent is named and it is not the destination base id.
            return (targetBaseId != null && targetBaseId != BaseDataID.DST_BASE_ID());
        }

        public static int GetMinKeyValue() 
        {
            return minKeyValue;
        }

        public static int GetMaxKeyValue() 
        {
            return maxKeyValue;
        }

        //---------------------------------------------------------------------------
        // * display data calculation and transformation
        //---------------------------------------------------------------------------
        public virtual void setupTransform(ModelContext mdc)
        {
        }

        public virtual void setupTransform(ModelContext mdc, IDrawContext cdata)
        {
        }

        //---------------------------------------------------------------------------
        // * drawing
        public abstract void draw(DrawParam dp, ModelContext mdc, IDrawContext cdata);
    }

        // Simple mesh information
    internal class MeshDrawData : DrawDataBase
    {
        /// <summary>
        /// Bits 1 to 4 of optionFlags hold the blend mode; bit 0 flags an extra color value.
        /// </summary>
        internal const int BlendFlagMask = 30;

        internal const int BlendNormal = 0;
        internal const int BlendAdditive = 1;
        internal const int BlendMultiply = 2;

        /// <summary>
        /// A negative textureIndex is drawn as texture 1 by draw.
        /// </summary>
        private int textureIndex = -1;

        private int pointCount;
        private int polygonCount;

        /// <summary>
        /// optionFlags and optionData are read only for format version 8 and later.
        /// </summary>
        private int optionFlags;
        private Dictionary<string, object> optionData;

        private ushort[] indices;
        private List<float[]> pointKeys;
        private float[] uvs;

        /// <summary>
        /// Extracted from optionFlags by readV2 and passed to drawTexture.
        /// </summary>
        private int blendMode;

        internal MeshDrawData()
            : base()
        {
            // Counts every MeshDrawData constructed, across all models.
            instanceCount++;
        }

        private static int instanceCount = 0;

        private static bool[] outsideParamBuffer = new bool[1];

        //---------------------------------------------------------------------------
        // * Serialize
        //---------------------------------------------------------------------------
        public override void readV2(BReader br)
        {
            base.readV2(br);

            // Stream order after the base fields: texture, point count, polygon count, indices,
            // keyed points, UVs, then the options for version 8 and later.
            textureIndex = br.readInt();

            pointCount = br.readInt();
            polygonCount = br.readInt();

            var tmpIndex = (int[])br.readObject();
            // Each triangle takes 3 indices, and only polygonCount * 3 of them are copied. Each
            // index is cast to ushort, so it is kept modulo 65536.
            indices = new ushort[polygonCount * 3];
            for (int j = polygonCount * 3 - 1; j >= 0; j--)
            {
                indices[j] = (ushort)tmpIndex[j];
            }

            var list = br.readObject() as List<object>;
            pointKeys = new List<float[]>(list.Count);
            for (int j = 0; j < list.Count; j++)
            {
                pointKeys.Add((float[])list[j]);
            }

            uvs = (float[])br.readObject();

            // Older formats carry no option block, so optionFlags stays 0 and blendMode keeps its
            // default of 0.
            if (br.getFormatVersion() >= 8)
            {
                this.optionFlags = br.readInt();

                if (optionFlags != BlendNormal)
                {
                    if ((optionFlags & BlendAdditive) != 0)
                    {
                        // The color value is read only when bit 0 is set, so the stream has this
                        // extra int only in that case.
                        int colorData = br.readInt();

                        if (optionData == null)
                        {
                            optionData = new Dictionary<string, object>();
                        }

                        optionData.Add("BK_OPTION_COLOR", colorData);
                    }

                    // Shifting out bit 0 leaves the mode number. For example, optionFlags 5 reads
                    // a color, and (5 & 30) >> 1 = 2 is BlendMultiply.
                    if ((optionFlags & BlendFlagMask) != 0)
                    {
                        blendMode = (optionFlags & BlendFlagMask) >> 1;
                    }
                    else
                    {
                        blendMode = BlendNormal;
                    }
                }
            }
            else
            {
                optionFlags = 0;
            }
        }

        //---------------------------------------------------------------------------
        // * Display data initialization
        public override IDrawContext init(ModelContext mdc)
        {
            MeshDrawContext dcont = new MeshDrawContext(this);
            // Each point takes two floats, x and y.
            int pointsLength = pointCount * 2;
            bool hasTransform = needTransform();

            if (dcont.positions != null)
            {
                dcont.positions = null;
            }

            dcont.positions = new float[pointsLength];

            if (dcont.transformedPositions != null)
            {
                dcont.transformedPositions = null;
            }

            // transformedPositions is allocated only when there is a parent; draw and
            // setupTransform choose by its null check.
            dcont.transformedPositions = hasTransform ? new float[pointsLength] : null;

            return dcont;
        }

        //---------------------------------------------------------------------------
        // * data calculation
        public override void setupInterpolate(ModelContext mdc, IDrawContext _cdata)
        {
            MeshDrawContext mcdata = (MeshDrawContext)_cdata;

            // When no bound parameter changed, the previous draw order, opacity and positions are
            // all kept.
            if (!paramBinding.NeedsUpdate(mdc))
            {
                return;
            }

            base.setupInterpolate(mdc, mcdata);

            // Outside the keyed range, positions keep their last values and the vertices are not
            // blended.
            if (mcdata.paramOutside[0])
            {
                return;
            }

            //--------------------------------------------------------------------
            bool[] isout = outsideParamBuffer;

            isout[0] = false;

            // Blends the keyed vertex arrays into positions as x, y pairs.
            PivotInterpolator.InterpolateVertices(mdc, this.paramBinding, isout, this.pointCount, this.pointKeys, mcdata.positions, 0, 2);
        }

        //--------------------------------------------------------------------
        // * coordinate transformation
        //--------------------------------------------------------------------
        public override void setupTransform(ModelContext mdc, IDrawContext _cdata)
        {
            try
            {
                MeshDrawContext mcdata = (MeshDrawContext)_cdata;
                // When the parameters are out of range, the transform is skipped as well, which
                // matches the early return in setupInterpolate.
                if (!_cdata.paramOutside[0])
                {
                    base.setupTransform(mdc);
                    if (needTransform())
                    {
                        BaseDataID target_baseDataID = getTargetBaseDataID();

                        // UnsetIndex means not looked up yet. A negative result is kept, so the
                        // error below is logged on every call instead of the lookup being retried.
                        if (mcdata.targetIndex == UnsetIndex)
                        {// 1st
                            mcdata.targetIndex = mdc.getBaseDataIndex(target_baseDataID);
                        }

                        // A failed lookup only logs an error; available is not changed here.
                        if (mcdata.targetIndex < 0)
                        {
                            //error
                            UtDebug.error("未対応の座標系 :: %s", target_baseDataID);
                        }
                        else
                        {
                            IBaseData baseData = mdc.getBaseData(mcdata.targetIndex);
                            IBaseContext baseContext = mdc.getBaseContext(mcdata.targetIndex);

                            // The mesh is mapped only when its parent exists and its parameters
                            // are inside their range; otherwise it is marked unavailable.
                            if (baseData != null && !baseContext.isOutsideParam())
                            {
                                baseData.transformPoints(mdc, baseContext, mcdata.positions, mcdata.transformedPositions, pointCount, 0, 2);
                                mcdata.available = true;
                            }
                            else
                            {
                                mcdata.available = false;
                            }
                        }
                    }
                }
            }
            catch (DrawWrapperException)
            {
                // An exception that is already wrapped is rethrown as is, so nesting drawables do
                // not wrap it twice.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is wrapped with this drawable's id and the method tag.
                throw new DrawWrapperException(ex, getDrawDataID().toString(), "DDTexture/catch@setupTransform");
            }
        }

        public override void draw(DrawParam dp, ModelContext mdc, IDrawContext _cdata)
        {
            if (_cdata.paramOutside[0])
            {
                return;
            }

            MeshDrawContext mcdata = (MeshDrawContext)_cdata;

            // A negative textureIndex falls back to texture 1.
            int type = textureIndex;
            if (type < 0)
            {
                type = 1;
            }

            // The final opacity is the interpolated opacity times the opacity of the containing
            // part; for example, 0.8 * 0.5 = 0.4.
            float opacity = getOpacity(mdc, mcdata) *
                              _cdata.partsOpacity;
            // The parent-mapped points are used when they exist, which matches the choice made in
            // setupTransform.
            float[] points = (mcdata.transformedPositions != null) ? mcdata.transformedPositions : mcdata.positions;

            dp.setCurrentDDID(drawDataId);
            // The index count is 3 per triangle, and the blend mode comes from the option flags
            // read in readV2.
            dp.drawTexture(type, 3 * polygonCount, indices, points, this.uvs, opacity, blendMode);
        }

                public class MeshDrawContext : IDrawContext
        {
            /// <summary>
            /// Cached parent index, unset until the first setupTransform that needs a parent.
            /// </summary>
            internal int targetIndex = UnsetIndex;

                internal float[] positions;
                internal float[] transformedPositions;

                internal MeshDrawContext(IDrawData dd)
                : base(dd)
            {
            }
        }
        
    }
}

// 例外 - Exception
namespace live2d
{
    /// <summary>
    /// Carries the drawable's name and the method tag that the wrapping code in setupTransform
    /// supplies.
    /// </summary>
    internal class DrawWrapperException : Exception
    {
        internal const long UnsetCode = -1L;
        internal string drawDataName;
        internal string origin;

        internal DrawWrapperException(Exception ex, string drawDataName, string origin)
        {
            this.drawDataName = drawDataName;
            this.origin = origin;
        }
    }
}

// 描画 - Drawing
namespace live2d
{
    #region Composite Parameters

    /// <summary>
    /// One source mesh prepared for Unity's mesh combining, together with its vertex color and the
    /// index of its source.
    /// </summary>
    internal class MeshCombineEntry
    {
        public UnityEngine.CombineInstance Instance;
        public int SourceIndex;
        public UnityEngine.Color VertexColor;
        public MeshCombineEntry()
        {
            Instance = new UnityEngine.CombineInstance();
            // Every entry owns a new empty Mesh and an identity transform, so the mesh is combined
            // in place without moving it.
            Instance.mesh = new UnityEngine.Mesh();
            Instance.transform = UnityEngine.Matrix4x4.identity;

            // Alpha starts at 0 and SourceIndex at -1 until the entry is filled.
            VertexColor.a = 0.000f;
            SourceIndex = -1;
        }
    }
    #endregion

    #region Composite Processing
    /// <summary>
    /// Keeps a reusable list of CombineInstances in sync with Entries and holds the combined output
    /// mesh.
    /// </summary>
    internal class CombinedMeshBuilder
    {
        /// <summary>
        /// Reused across calls so that it grows or shrinks to match Entries instead of being
        /// rebuilt.
        /// </summary>
        private List<UnityEngine.CombineInstance> combines;

        public UnityEngine.Mesh CombinedMesh;
        public int MeshIndex;
        public List<MeshCombineEntry> Entries;

        public CombinedMeshBuilder()
        {
            combines = new List<UnityEngine.CombineInstance>();

            CombinedMesh = new UnityEngine.Mesh();
            Entries = new List<MeshCombineEntry>();

            MeshIndex = -1;
        }

        public UnityEngine.CombineInstance[] GetCombineInstances()
        {
            var needed = Entries.Count;
            var allocated = combines.Count;
            
            // CombineInstance is a struct, so each slot receives a copy of the entry's instance;
            // later changes to an entry appear only after the next call.
            for (int i = 0; i < needed; ++i)
            {
                if(combines.Count <= i)
                {
                    combines.Add(Entries[i].Instance);
                }
                else
                {
                    combines[i] = Entries[i].Instance;
                }
                
            }
            // Extra slots left from a longer earlier list are removed. For example, with 5
            // allocated and 3 needed, 2 are removed starting at index 3.
            if (needed < allocated)
            {
                combines.RemoveRange(needed, allocated - needed);
            }
            // ToArray returns a new array on each call, in Entries order.
            return combines.ToArray();
        }
    }
    #endregion
}
