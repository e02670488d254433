/*
 * A single keyframe holds its own time and value, plus end time, end value, span and slope that
 * the owning collection derives from the next key. Changing Value or Time first tells the owning
 * collection so it can re-sort and recompute those fields, then raises the matching event. Value
 * changes are also passed up when the key is a component of a compound key. Evaluation is handed
 * to a replaceable interpolation object.
 */
using System;

namespace PxAnim {
    public class ValueKey {
        internal ValueKeyCollection pParentColl;
        /// <summary>
        /// Set together with hasParent by Vector3Key for its y and z component keys.
        /// </summary>
        internal ValueKey parentKey;
        internal bool hasParent = false;
        internal IInterpolateValue valInterp = new ValueLinearInterpolation();

        public float pValue;
        internal float pValueEnd;
        /// <summary>
        /// Slope over the span: value 2 at time 1 followed by 8 at time 4 gives (8-2)/3 = 2. It is
        /// 0 when the span is 0.
        /// </summary>
        internal float pValueFactor;
        public float pTime;
        internal float pDuration;
        internal float pTimeEnd;

        public ValueKey() {

        }

        public ValueKey( float value, float time ) {
            pValue = value;
            pTime = time;
        }

        #region properties

        public IInterpolateValue ValueInterpolation {
            get {
                return valInterp;
            }
            set {
                valInterp = value;
            }
        }

		/// <summary>
		/// アニメーションの値
		/// </summary>
		public virtual Single Value {
			get {
				return pValue;
			}
			set {
				// Assigning the current value is a no-op and raises nothing.
				if ( pValue != value ) {
					pValue = value;
					if ( pParentColl != null ) {
						pParentColl.KeyValueChanged( this );
					}
					RaiseValueChanged();
				}
			}
		}

		public Single ValueEnd {
			get {
				return pValueEnd;
			}
		}

		public Single ValueFactor {
			get {
				return pValueFactor;
			}
		}

		/// <summary>
		/// キーに登録されている時間
		/// アニメーションが始まってからの時間のハズ
		/// </summary>
		public virtual float Time {
			get {
				return pTime;
			}
			set {
				if ( pTime != value ) {
					pTime = value;
					if ( pParentColl != null ) {
						pParentColl.KeyTimeChanged( this );
					}
					RaiseTimeChanged();
				}
			}
		}

		/// <summary>
		/// 次に登録されているキーの時間
		/// </summary>
		public Single TimeEnd {
			get {
				return pTimeEnd;
			}
		}

		/// <summary>
		/// このキーのアニメーションの長さ
		/// </summary>
		public Single Duration {
			get {
				return pDuration;
			}
		}

		#endregion

		#region events

		public event EventHandler ValueChanged;
        public event EventHandler TimeChanged;

        protected virtual void RaiseValueChanged() {
            if ( ValueChanged != null ) {
                ValueChanged( this, EventArgs.Empty );
            }

            if ( hasParent ) {
                parentKey.OnChildKeyValueChanged( this );
            }
        }

        protected virtual void RaiseTimeChanged() {
            if ( TimeChanged != null ) {
                TimeChanged( this, EventArgs.Empty );
            }
        }

        protected virtual void OnChildKeyValueChanged( ValueKey changedKey ) {
            
        }

        #endregion

        /// <summary>
        /// Works from the derived fields, which hold zeros until a collection fills them in.
        /// </summary>
        public virtual float GetValueAtTime( float time ) {
            return valInterp.GetValue( this, time );
        }
    }
}
