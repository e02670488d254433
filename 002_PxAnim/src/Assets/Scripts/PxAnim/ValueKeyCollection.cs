/*
 * Keeps keys ordered by time and owns their derived fields. After every insert, removal, clear, or
 * key value or time change it reruns UpdateKeys. UpdateKeys fills each key's end time, end value,
 * span and slope from its successor and writes the last key's time to the parent animation's
 * duration. Keys learn their owner through pParentColl, which is set on insert and cleared on
 * removal, and this is how their setters reach back here.
 */
using System;
using System.Collections.Generic;

namespace PxAnim {

    public class ValueKeyCollection : System.Collections.CollectionBase {
        internal ValueAnimation pParentAnimation;

        public ValueKeyCollection( ValueAnimation valueAnimation ) {
            pParentAnimation = valueAnimation;
        }

		/// <summary>Gets or sets the element at the specified index.</summary>
		public ValueKey this[ int index ] {
            get { return (ValueKey)List[ index ]; }
            set { List[ index ] = value; }
        }

        /// <summary>
        /// The key is placed by time, not appended, and the returned index is its position.
        /// </summary>
        public int Add( ValueKey value ) {
            int index = FindNextIndexByTime( value.pTime );
            List.Insert( index, value );

            return index;
        }

        public int IndexOf( ValueKey value ) {
            return List.IndexOf( value );
        }

        private void Insert( int index, ValueKey value ) {
            List.Insert( index, value );
        }

        public void Remove( ValueKey value ) {
            List.Remove( value );
        }

        public bool Contains( ValueKey value ) {
            return List.Contains( value );
        }

        #region called from ValueKey

        internal virtual void KeyValueChanged( ValueKey vKey ) {
            int index = IndexOf( vKey );

            if ( index > 0 ) {
                this[ index - 1 ].pValueEnd = vKey.pValue;
            }

            if ( index == Count - 1 ) {
                vKey.pValueEnd = vKey.pValue;
            }

            UpdateKeys();
        }

        /// <summary>
        /// Remove and Insert go through List, so the key is briefly detached and reattached, and
        /// UpdateKeys runs after each step.
        /// </summary>
        internal void KeyTimeChanged( ValueKey vKey ) {
            Remove( vKey );
            int index = FindNextIndexByTime( vKey.pTime );
            Insert( index, vKey );

            UpdateKeys();
        }

        #endregion

        public int GetIndexByTime( float time ) {
            if ( Count == 0 ) {
                return -1;
            }

            // Negative times map to the first key and times past the duration map to the last.
            // Otherwise the first key whose start and end enclose the time wins, so with keys at
            // 0, 2 and 5 a time of 2 gives index 0. The last key has zero span and matches only
            // its exact time.
            if ( time < 0 ) {
                return 0;
            }

            if ( time > pParentAnimation.pDuration ) {
                return Count - 1;
            }

            for ( int i = 0; i < Count; i++ ) {
                ValueKey key = this[ i ];
                if ( key.pTime <= time && key.pTimeEnd >= time ) {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns one past the last key earlier than time: keys at 0, 2 and 5 with time 3 give 2.
        /// When no key is earlier, it returns 0 if the first key is later and 1 otherwise.
        /// </summary>
        protected int FindNextIndexByTime( float time ) {
            if ( Count == 0 ) {
                return 0;
            }

            int index = 0;
            for ( int i = 0; i < Count; i++ ) {
                ValueKey key = this[ i ];
                if ( key.pTime < time ) {
                    index = i;
                }
            }

            return ( index == 0 && this[ 0 ].pTime > time ) ? 0 : index + 1;
        }

        protected internal virtual void UpdateKeys() {
            if ( Count == 0 ) {
                pParentAnimation.pDuration = 0;
                return;
            }

            if ( Count < 2 ) {
                this[ 0 ].pDuration = 0;
                this[ 0 ].pTimeEnd = this[ 0 ].pTime;
                this[ 0 ].pValueEnd = this[ 0 ].pValue;
                pParentAnimation.pDuration = this[ 0 ].pTime;
                return;
            }

            // Example: keys (time 0, value 0), (2, 4), (5, 1) give spans 2 and 3, slopes 2 and -1,
            // a zero span for the last key, and a duration of 5.
            Single end = this[ 0 ].pTime;
            for ( int i = 0; i < Count; i++ ) {
                ValueKey key = this[ i ];
                ValueKey nextKey = null;
                if ( i < Count - 1 ) {
                    nextKey = this[ i + 1 ];
                    key.pDuration = nextKey.pTime - key.pTime;
                    key.pTimeEnd = nextKey.pTime;
                    key.pValueEnd = nextKey.pValue;
                }

                if ( i == Count - 1 ) {
                    key.pTimeEnd = key.pTime;
                    key.pDuration = 0;
                    key.pValueEnd = key.pValue;

                } else {

                    key.pValueFactor = key.pDuration == 0 ? 0 : ( key.pValueEnd - key.pValue ) / key.pDuration;

                    if ( nextKey != null ) {
                        end = nextKey.pTime;
                    }
                    
                }
            }

            pParentAnimation.pDuration = end;
        }

        protected override void OnInsertComplete( int index, object value ) {
            ((ValueKey)value).pParentColl = this;
            base.OnInsertComplete( index, value );
            UpdateKeys();
        }

        protected override void OnRemoveComplete( int index, object value ) {
            ((ValueKey)value).pParentColl = null;
            base.OnRemoveComplete( index, value );
            UpdateKeys();
        }

        protected override void OnClearComplete() {
            base.OnClearComplete();
            UpdateKeys();
        }
    }
}
