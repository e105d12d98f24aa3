/*
 * Maps current parameter values onto the keyforms of a list of pivot entries. NeedsUpdate reports
 * whether setup is pending or any referenced parameter changed. CalcPivotValues finds, per entry,
 * the key segment the value falls in and its interpolation weight, stores both on the entry, and
 * returns how many entries interpolate. BuildPivotTable turns that count and the stored results
 * into combined keyform indices for every low/high combination, plus the list of weights.
 */
using System;
using System.Collections.Generic;
namespace live2d
{
    //====================================================================
    // class PivotManager
    //====================================================================
    internal class PivotManager : ISerializableV2
    {
        private List<PivotEntry> pivots;

        internal PivotManager()
        {
        }

        public void readV2(BReader br) 
        {
            // The serialized object is expected to be a list whose elements are all PivotEntry
            // objects.
            List<System.Object> list = br.readObject() as List<System.Object>;
            pivots = new List<PivotEntry>(list.Count);
            for (int i = 0; i < list.Count; i++)
                pivots.Add((PivotEntry)(list[i]));
        }

        /// <summary>
        /// Returns true if setup is required or context.isParamChanged is true for any pivot's parameter index.
        /// </summary>
        internal bool NeedsUpdate(ModelContext context)
        {
            if (context.requireSetup())
            {
                return true;
            }
            int initVersion = context.getInitVersion();

            for (int i = pivots.Count - 1; i >= 0; i--)
            {
                // A cached index is used only when it belongs to the current init version.
                // Otherwise the index is looked up here but not stored; CalcPivotValues does the
                // caching.
                int value = pivots[i].GetCachedParamIndex(initVersion);
                if (value == PivotEntry.NoIndex)
                {
                    value = context.getParamIndex(pivots[i].getParamID());
                }
                if (context.isParamChanged(value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keys are read as ascending, and a value within 0.0001 of a key matches it. With keys
        /// -30, 0, 30 and value 15, the value lies between keys 1 and 2, giving index 1 and weight
        /// (15 - 0) / (30 - 0) = 0.5. Values below the first key or above the last clamp to that
        /// key and set outOfRange[0], which is never cleared here.
        /// </summary>
        internal int CalcPivotValues(ModelContext context, bool[] outOfRange)
        {
            int pivotCount = pivots.Count;
            int initVersion = context.getInitVersion();

            int interpCount = 0;
            for (int i = 0; i < pivotCount; i++)
            {
                PivotEntry pivot = pivots[i];
                int index = pivot.GetCachedParamIndex(initVersion);
                if (index == PivotEntry.NoIndex)
                {
                    index = context.getParamIndex(pivot.getParamID());
                    pivot.SetCachedParamIndex(index, initVersion);
                }
                // A negative parameter index stops the whole calculation with an exception naming
                // the parameter ID.
                if (index < 0)
                {
                    throw new Exception("PivotManager#calcPivotValue() :tmpParamIndex < 0 " + pivot.getParamID());
                }
                float value = (index < 0) ? 0 : context.getParamFloat(index);
                int length = pivot.GetKeyCount();
                float[] bPointArray = pivot.GetKeys();
                int pivotIndex = -1;
                float pivotRate = 0;


                // A single-pass block, so each case can break straight to storing the index and
                // weight. With no keys, the index stays -1 and the weight 0.
                do
                {
                    if (length < 1)
                    {
                        break;
                    }
                    if (length == 1)
                    {
                        float key = bPointArray[0];
                        if ((key - 0.0001f < value) && (value < (key + 0.0001f)))
                        {
                            pivotIndex = 0;
                            pivotRate = 0.0f;
                            break;
                        }
                        pivotIndex = 0;
                        outOfRange[0] = true;
                        break;
                    }
                    float pivotMax = bPointArray[0];
                    if (value < pivotMax - 0.0001f)
                    {
                        pivotIndex = 0;
                        outOfRange[0] = true;
                        break;
                    }
                    if (value < pivotMax + 0.0001f)
                    {
                        pivotIndex = 0;
                        break;
                    }
                    bool found = false;
                    for (int k = 1; k < length; k++)
                    {
                        float next = bPointArray[k];
                        // A value close to key k maps to k exactly. A value strictly between keys
                        // maps to the lower key with a fraction and counts as an interpolation.
                        if (value < (next + 0.0001f))
                        {
                            if ((next - 0.0001f) < value)
                            {
                                pivotIndex = k;
                            }
                            else
                            {
                                pivotIndex = k - 1;
                                pivotRate = (value - pivotMax) / (next - pivotMax);
                                interpCount++;
                            }
                            found = true;
                            break;
                        }
                        pivotMax = next;
                    }
                    if (!found)
                    {
                        pivotIndex = length - 1;
                        pivotRate = 0.0f;
                        outOfRange[0] = true;
                    }
                } while (false);
                pivot.SetPivotIndex(pivotIndex);
                pivot.SetInterpWeight(pivotRate);
            }
            return interpCount;
        }

        //CalcInterpolatedIndex + setPivotFactor
        internal void BuildPivotTable(short[] table, float[] rates, int interpCount)
        {
            int tableSize = 1 << interpCount;
            // Past this size, a notice is printed to the console and the build continues.
            if ((tableSize + 1) > ModelContext.PivotTableSize)
            {
                System.Console.Write("=================================================\n");
                System.Console.Write("想定サイズを超える補間回数です {0}\n ", tableSize);
                System.Console.Write("Live2D.h / PIVOT_TABLE_SIZE を大きくして下さい\n");
                System.Console.Write("=================================================\n");
            }

            int pivotCount = pivots.Count;
            int keyStride = 1;
            int bitStride = 1;
            int rateIndex = 0;
            for (int i = 0; i < tableSize; i++)
            {
                table[i] = 0;
            }

            for (int j = 0; j < pivotCount; j++)
            {
                PivotEntry pivot = pivots[j];
                if (pivot.GetInterpWeight() == 0)
                {
                    int offset = pivot.GetPivotIndex() * keyStride;
                    for (int m = 0; m < tableSize; m++)
                    {
                        table[m] += (short)offset;
                    }
                }
                else
                {
                    int lowIndex = keyStride * pivot.GetPivotIndex();
                    int highIndex = keyStride * (pivot.GetPivotIndex() + 1);
                    for (int k = 0; k < tableSize; k++)
                    {
                        table[k] += (short)(((k / bitStride) % 2) == 0 ? lowIndex : highIndex);
                    }

                    rates[rateIndex++] = pivot.GetInterpWeight();
                    bitStride *= 2;
                }
                keyStride *= pivot.GetKeyCount();
            }
            // One slot past the table and one past the weights are also written, so both arrays
            // need a spare element.
            table[tableSize] = 0x7fff;
            rates[rateIndex] = -1f;
        }
    }
}
