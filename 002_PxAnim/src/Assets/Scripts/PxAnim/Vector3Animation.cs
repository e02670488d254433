using System;
using System.Collections.Generic;
using PxAnim;
using UnityEngine;
namespace PxAnim
{
    public class Vector3Animation : ValueAnimation
    {

       

        

        public class Vector3KeyCollection : ValueKeyCollection
        {
            internal float totalDistance = 0;

            public string GetInfo()
            {
                string s = "";
                string newLine ="" +(char)13+ (char)10;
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


            internal override void KeyValueChanged(PxAnim.ValueKey vKey)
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

            public int Add(Vector3Key value)
            {
                int num = this.FindNextIndexByTime(value.pTime);
                base.List.Insert(num, value);
                return num;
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

            protected internal override void UpdateKeys()
            {
                if (base.Count == 0)
                {
                    totalDistance = 0;
                    this.pParentAnimation.pDuration = 0f;
                    return;
                }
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

                float durationMax = this[0].pTime;
                float pTimeEnd = durationMax;
                float distanceTotal = 0;
                for (int i = 0; i < base.Count; i++)
                {
                    Vector3Key key2 = this[i];
                    Vector3Key key = null;

                    if (i < base.Count - 1)
                    {
                        key = this[i + 1];
                        key2.pDuration = key.pTime - key2.pTime;
                        key2.yKey.pDuration = key.yKey.pTime - key2.yKey.pTime;
                        key2.zKey.pDuration = key.zKey.pTime - key2.zKey.pTime;

                        key2.pTimeEnd = key.pTime;
                        key2.yKey.pTimeEnd = key.yKey.pTime;
                        key2.zKey.pTimeEnd = key.zKey.pTime;

                        key2.pValueEnd = key.pValue;
                        key2.yKey.pValueEnd = key.yKey.pValue;
                        key2.zKey.pValueEnd = key.zKey.pValue;
                    }
                    if (i == base.Count - 1)
                    {
                        key2.pTimeEnd = key2.pTime;
                        key2.yKey.pTimeEnd = key2.yKey.pTime;
                        key2.zKey.pTimeEnd = key2.zKey.pTime;
                        key2.pDuration = 0;
                        key2.yKey.pDuration = 0;
                        key2.zKey.pDuration = 0;
                        key2.pValueEnd = key2.pValue;
                        key2.yKey.pValueEnd = key2.yKey.pValue;
                        key2.zKey.pValueEnd = key2.zKey.pValue;
                    }
                    else
                    {
                        key2.pValueFactor = key2.pDuration == 0 ? 0 : (key2.pValueEnd - key2.pValue) / key2.pDuration;
                        key2.yKey.pValueFactor = key2.yKey.pDuration == 0 ? 0 : (key2.yKey.pValueEnd - key2.yKey.pValue) / key2.yKey.pDuration;
                        key2.zKey.pValueFactor = key2.zKey.pDuration == 0 ? 0 : (key2.zKey.pValueEnd - key2.zKey.pValue) / key2.zKey.pDuration;

                        if (key != null)
                            pTimeEnd = key.pTime;

                    }
                    key2.UpdateDistance();
                    distanceTotal += key2.Distance;
                }
                totalDistance = distanceTotal;
                this.pParentAnimation.pDuration = pTimeEnd;
            }
        }

     

        public float TotalDistance
        {
            get
            {
                return ((Vector3KeyCollection)keys).totalDistance;
            }
        }
        
        

        public Vector3Animation()
        {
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
            if (this.pLoop && this.pDuration > 0)
            {
                time2 = time % this.pDuration; //limit the time to make it less or equal to duration
            }
            int index = keys.GetIndexByTime(time2);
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
        public void UpdateKeys()
        {
            keys.UpdateKeys();
        }

    }
}
