/*
 * A three-dimensional keyframe made of three scalar keys: the key itself carries x, and two child
 * keys carry y and z, all kept at one time. Setting the vector pushes each component into its key.
 * The child keys report back through OnChildKeyValueChanged, which refreshes the cached position
 * and notifies the owning collection. Evaluation combines the three per-component results, and
 * Distance is the length of the span from start to end position.
 */
using System;
using UnityEngine;

namespace PxAnim {
    public class Vector3Key : ValueKey {
        internal Vector3 _position;
        internal ValueKey yKey;
        internal ValueKey zKey;
        internal Single distance;

        public Vector3Key() {
            _position = new Vector3();

            yKey = new ValueKey();
            yKey.parentKey = this;
            yKey.hasParent = true;

            zKey = new ValueKey();
            zKey.parentKey = this;
            zKey.hasParent = true;
        }

        public Vector3Key( Vector3 position, float time )
            : base( position.x, time ) {
            _position = position;

            yKey = new ValueKey( position.y, time );
            yKey.parentKey = this;
            yKey.hasParent = true;

            zKey = new ValueKey( position.z, time );
            zKey.parentKey = this;
            zKey.hasParent = true;

            UpdateDistance();
        }

        private void OnValueChanged() {
            base.RaiseValueChanged();
        }

        public void UpdateDistance() {
            // Example: x going from 0 to 3, y from 0 to 4 and z unchanged gives 5. It reads the
            // end values as last computed.
            Vector3 offset = new Vector3( pValueEnd - pValue, yKey.pValueEnd - yKey.pValue, zKey.pValueEnd - zKey.pValue );

            distance = offset.magnitude;
        }

        public override float Time {
            get {
                return base.Time;
            }
            set {
                yKey.Time = value;
                zKey.Time = value;

                base.Time = value;
            }
        }

        public Vector3 Value {
            get {
                return _position;
            }
            set {
                // Each component setter writes its value back into _position through the change
                // callbacks, and an unchanged component raises nothing.
                _position = value;
                yKey.Value = _position.y;
                zKey.Value = _position.z;
                base.Value = _position.x;

                UpdateDistance();
            }
        }

        /// <summary>
        /// Hides rather than overrides the base method, so a call through a ValueKey reference, as
        /// in ValueAnimation, returns only x.
        /// </summary>
        public Vector3 GetValueAtTime( float time ) {
            return new Vector3( base.GetValueAtTime( time ),
                                yKey.GetValueAtTime( time ),
                                zKey.GetValueAtTime( time ));
        }

        protected override void OnChildKeyValueChanged( ValueKey changedKey ) {
            if ( changedKey == yKey ) {
                _position.y = changedKey.pValue;
            } else {
                _position.z = changedKey.pValue;
            }
            if ( pParentColl != null ) {
                pParentColl.KeyValueChanged( this );
            }

            OnValueChanged();
        }

        protected override void RaiseValueChanged() {
            _position.x = pValue;

            OnValueChanged();
        }

        public Single Distance {
            get {
                return distance;
            }
        }
    }
}
