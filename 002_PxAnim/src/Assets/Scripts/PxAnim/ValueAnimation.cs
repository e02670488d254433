/*
 * Stores scalar keyframes in a time-sorted collection and finds the animated value at a time. It
 * locates the key whose span covers that time and lets that key interpolate. The collection writes
 * pDuration back here after every change, which drives looping and clamping. Keys can be saved to
 * or loaded from XML through a typed dataset, and loading replaces every existing key.
 */
using System;

namespace PxAnim {
    public class ValueAnimation {
        protected ValueKeyCollection keys;

        public float pDuration;
        public bool pLoop;

        public ValueAnimation() {
            // Starts with one key of value 0 at time 0, so a fresh animation evaluates to 0 and
            // has a duration of 0.
            keys = new ValueKeyCollection( this );

            keys.Add( new ValueKey( 0, 0 ) );
        }

        #region vector animation data

        public void ReadFromXml( string fileName ) {
            if ( !System.IO.File.Exists( fileName ) )
                return;

            // Clearing resets pDuration to 0. Each row is then inserted by time, so rows need not
            // be sorted in the file.
            keys.Clear();

            using ( Data.ValueAnimationDataSet dataSet = new Data.ValueAnimationDataSet() ) {
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using ( System.Xml.XmlReader reader = System.Xml.XmlReader.Create( fileName, settings ) ) {
                    dataSet.ReadXml( reader, System.Data.XmlReadMode.IgnoreSchema );
                }
                foreach ( Data.ValueAnimationDataSet.KeysRow row in dataSet.Keys ) {
                    keys.Add( new ValueKey( row.Value, row.Time ) );
                }
            }
        }

        public void SaveToXml( string fileName ) {
            if ( System.IO.File.Exists( fileName ) ) {
                System.IO.File.Delete( fileName );
            }

            using ( Data.ValueAnimationDataSet dataSet = new Data.ValueAnimationDataSet() ) {
                foreach ( ValueKey key in keys ) {
                    dataSet.Keys.AddKeysRow( key.Time, key.Value );
                }

                dataSet.WriteXml( fileName, System.Data.XmlWriteMode.IgnoreSchema );
            }
        }
        #endregion

        /// <summary>
        /// 指定する時間でのアニメーションの値を返す。時間を指定してアニメーションの操作
        /// </summary>
        public virtual float GetValueAtTime( float time ) {

            float _time = time;

            // Skipped at duration 0 because a float remainder by 0 is NaN. Example: with a
            // duration of 4, time 9.5 wraps to 1.5.
            if ( pLoop && pDuration > 0 ) {
                _time %= pDuration;
            }

            int index = keys.GetIndexByTime( _time );

            // -1 means no key covers the time, such as a time before a first key that starts after
            // 0.
            if ( index == -1 ) {
                return 0;
            }

            ValueKey key = keys[ index ];
            
            return key.GetValueAtTime( _time );
        }

        public virtual ValueKeyCollection Keys {
            get {
                return keys;
            }
        }

        public Single Duration {
            get {
                return pDuration;
            }
        }

        /// <summary>
        /// ループ再生するのかしないのか
        /// ループ再生する場合、指定した時間がDurationよりも大きい場合Durationで除算されたあまりを使用して計算する
        /// </summary>
		public bool Loop {
            get {
                return pLoop;
            }
            set {
                pLoop = value;
            }
        }
    }
}
