/*
 * Keeps a time-ordered list of keys, each with its own value fields plus yKey and zKey sub-keys,
 * and samples a Vector3 from them at a given time. The key collection fills in each key's end
 * time, end value, duration and slope from the key that follows it, and sums the keys' distances
 * into a cached total. UpdateKeys also writes the parent animation's duration, which
 * GetValueAtTime uses to wrap time when looping. GetValueAtTime then finds the key covering that
 * time and lets the key produce the value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace PxAnim
{
    public class Vector3Animation : ValueAnimation
    {

       

        

        public class Vector3KeyCollection : ValueKeyCollection
        {
            /// <summary>
            /// Sum of all keys' Distance as of the last UpdateKeys; it is reset to 0 when there are
            /// fewer than two keys.
            /// </summary>
            internal float totalDistance = 0;

            /// <summary>
            /// Builds a debug text with the key count, then one line per key: time to three
            /// decimals, value, and distance to two decimals.
            /// </summary>
            public string GetInfo()
            {
                string s = "";
                string newLine = "\r\n";
                s += "Count: " + this.Count.ToString() + newLine;
                foreach (Vector3Key key in this)
                {
                    s += key.Time.ToString("n3")+ "\t: " + key.Value.ToString() + "\t D: " + key.Distance.ToString("n2") + newLine;
                }
                return s;
            }

            public Vector3KeyCollection(Vector3Animation vecAnim)
                : base(vecAnim)
            {
            }


            /// <summary>
            /// The previous key's segment is re-ended at this key's new start values, and a last
            /// key is collapsed onto its own values. UpdateKeys then recomputes every key, and this
            /// key's distance is refreshed last.
            /// </summary>
            internal override void KeyValueChanged(ValueKey vKey)
            {
                Vector3Key key = (Vector3Key)vKey;
                int index = base.IndexOf(vKey);
                if (index > 0)
                {
                    this[index - 1].pValueEnd = key.pValue;
                    this[index - 1].yKey.pValueEnd = key.yKey.pValue;
                    this[index - 1].zKey.pValueEnd = key.zKey.pValue;
                }


                if (index == base.Count - 1)
                {
                    key.pValueEnd = key.pValue;
                    key.yKey.pValueEnd = key.yKey.pValue;
                    key.zKey.pValueEnd = key.zKey.pValue;
                }
                this.UpdateKeys();
                key.UpdateDistance();
            }

            /// <summary>
            /// The setter replaces the key in place without re-sorting by time, then recomputes all
            /// derived fields.
            /// </summary>
            public new Vector3Key this[int index]
            {
                get
                {
                    return (Vector3Key)base.List[index];
                }
                set
                {
                    base.List[index] = value;
                    this.UpdateKeys();
                }
            }

            /// <summary>
            /// Inserts at the index that FindNextIndexByTime gives for the key's start time, and
            /// returns that index.
            /// </summary>
            public int Add(Vector3Key value)
            {
                int index = this.FindNextIndexByTime(value.pTime);
                base.List.Insert(index, value);
                return index;
            }

            public int IndexOf(Vector3Key value)
            {
                return base.List.IndexOf(value);
            }

            public void Remove(Vector3Key value)
            {
                base.List.Remove(value);
            }

            public bool Contains(Vector3Key value)
            {
                return base.List.Contains(value);
            }

            /// <summary>
            /// Rebuilds every key's derived fields from its successor. An empty list, a single key
            /// and two or more keys are handled separately.
            /// </summary>
            protected internal override void UpdateKeys()
            {
                if (base.Count == 0)
                {
                    totalDistance = 0;
                    this.pParentAnimation.pDuration = 0f;
                    return;
                }
                // A lone key becomes a zero-length segment that ends at its own time and value.
                // The animation duration is then that key's time, not zero.
                if (base.Count < 2)
                {
                    this[0].pDuration = 0f;
                    this[0].yKey.pDuration = 0f;
                    this[0].zKey.pDuration = 0f;
                    this[0].pTimeEnd = this[0].pTime;
                    this[0].yKey.pTimeEnd = this[0].yKey.pTime;
                    this[0].zKey.pTimeEnd = this[0].zKey.pTime;
                    this[0].pValueEnd = this[0].pValue;
                    this[0].yKey.pValueEnd = this[0].yKey.pValue;
                    this[0].zKey.pValueEnd = this[0].zKey.pValue;
                    totalDistance = 0;
                    this.pParentAnimation.pDuration = this[0].pTime;
                    return;
                }

                // For keys at times 0, 2 and 5, the durations become 2, 3 and 0, and end finishes
                // at 5, the last key's time.
                float end = this[0].pTime;
                float distanceTotal = 0;
                for (int i = 0; i < base.Count; i++)
                {
                    Vector3Key key = this[i];
                    Vector3Key nextKey = null;

                    if (i < base.Count - 1)
                    {
                        nextKey = this[i + 1];
                        key.pDuration = nextKey.pTime - key.pTime;
                        key.yKey.pDuration = nextKey.yKey.pTime - key.yKey.pTime;
                        key.zKey.pDuration = nextKey.zKey.pTime - key.zKey.pTime;

                        key.pTimeEnd = nextKey.pTime;
                        key.yKey.pTimeEnd = nextKey.yKey.pTime;
                        key.zKey.pTimeEnd = nextKey.zKey.pTime;

                        key.pValueEnd = nextKey.pValue;
                        key.yKey.pValueEnd = nextKey.yKey.pValue;
                        key.zKey.pValueEnd = nextKey.zKey.pValue;
                    }
                    if (i == base.Count - 1)
                    {
                        key.pTimeEnd = key.pTime;
                        key.yKey.pTimeEnd = key.yKey.pTime;
                        key.zKey.pTimeEnd = key.zKey.pTime;
                        key.pDuration = 0;
                        key.yKey.pDuration = 0;
                        key.zKey.pDuration = 0;
                        key.pValueEnd = key.pValue;
                        key.yKey.pValueEnd = key.yKey.pValue;
                        key.zKey.pValueEnd = key.zKey.pValue;
                    }
                    else
                    {
                        // Slope per unit time: for a value going from 1 to 7 over a duration of 2
                        // it is 3. ValueLinearInterpolation then returns (t - pTime) * 3 + 1. A
                        // zero duration gives a slope of 0 instead of dividing by zero.
                        key.pValueFactor = key.pDuration == 0 ? 0 : (key.pValueEnd - key.pValue) / key.pDuration;
                        key.yKey.pValueFactor = key.yKey.pDuration == 0 ? 0 : (key.yKey.pValueEnd - key.yKey.pValue) / key.yKey.pDuration;
                        key.zKey.pValueFactor = key.zKey.pDuration == 0 ? 0 : (key.zKey.pValueEnd - key.zKey.pValue) / key.zKey.pDuration;

                        if (nextKey != null)
                            end = nextKey.pTime;

                    }
                    // Distance is refreshed only after the end values are set. The last key's
                    // distance is added to the total too.
                    key.UpdateDistance();
                    distanceTotal += key.Distance;
                }
                totalDistance = distanceTotal;
                // Duration is the last key's absolute time, measured from 0 rather than from the
                // first key.
                this.pParentAnimation.pDuration = end;
            }
        }

     

        public float TotalDistance
        {
            get
            {
                // This cached value is current only as of the last UpdateKeys call.
                return ((Vector3KeyCollection)keys).totalDistance;
            }
        }
        
        

        public Vector3Animation()
        {
            // Installs the typed collection, so the casts in Keys and TotalDistance hold.
            keys = new  Vector3KeyCollection(this);
        }

        public new  Vector3KeyCollection Keys
        {
            get
            {
                return (Vector3KeyCollection)base.Keys;
            }
        }

        /// <summary>
        /// Calculates the interpolated value at requested time
        /// </summary>
        /// <param name="time">time to interpolate value</param>
        /// <returns>interpolated value</returns>
        public Vector3 GetValueAtTime(float time)
        {
            float time2 = time;
            // Wrapping happens only when looping with a positive duration; float modulo by zero
            // would yield NaN. For a duration of 5, a time of 12 maps to 2.
            if (this.pLoop && this.pDuration > 0)
            {
                time2 = time % this.pDuration; //limit the time to make it less or equal to duration
            }
            int index = keys.GetIndexByTime(time2);
            // When no key covers the time, the zero vector is returned.
            if (index == -1)
            {
                return new Vector3();
            }
            else
            {
                Vector3Key key = (Vector3Key)keys[index];

                return key.GetValueAtTime(time2);
            }
        }
        /// <summary>
        /// Public entry point for recomputing all derived key fields after keys have been edited.
        /// </summary>
        public void UpdateKeys()
        {
            keys.UpdateKeys();
        }

    }
}
