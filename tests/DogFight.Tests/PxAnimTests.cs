/*
 * Unit tests for PxAnim's key-frame animations, run without any scene. ValueAnimation and
 * Vector3Animation are expected to keep their keys sorted by time and to interpolate linearly
 * between neighbouring keys. Outside the keys they hold the first or last value, and when looping
 * they wrap time by the duration. Vector3 keys also measure the distance to the next key. The
 * tests edit keys after adding them to check that the list re-sorts and that neighbours update,
 * and they round-trip a ValueAnimation through an XML file.
 */
using System.IO;
using System.Linq;
using PxAnim;
using UnityEngine;
using Xunit;

namespace Tests
{
    // PxAnim: ValueAnimation as ProjectileShrapnel drives it, Vector3Animation as Path drives it.
    public class PxAnimTests
    {
        /// <summary>
        /// The keys end up at times 0, 1 and 3 with values 0, 10 and 20. a and b are handed out so
        /// tests can edit them after adding.
        /// </summary>
        static ValueAnimation Anim(out ValueKey a, out ValueKey b)
        {
            ValueAnimation anim = new ValueAnimation(); // starts with its own key (0 at time 0)
            anim.Keys.Add(a = new ValueKey(10f, 1f));
            anim.Keys.Add(b = new ValueKey(20f, 3f));
            return anim;
        }

        /// <summary>
        /// The times of the keys in list order, used to check the sorting.
        /// </summary>
        static float[] Times(ValueAnimation anim) { return anim.Keys.Cast<ValueKey>().Select(k => k.Time).ToArray(); }

        [Fact]
        public void ValueAnimation_InterpolatesClampsAndLoops()
        {
            ValueAnimation anim = Anim(out _, out _);
            Assert.Equal(new[] { 0f, 1f, 3f }, Times(anim));
            Assert.Equal(3f, anim.Duration);
            // Time 0.5 is halfway from 0 to 10, giving 5. Time 2 is halfway from 1 to 3, so
            // halfway from 10 to 20, giving 15.
            Assert.Equal(5f, anim.GetValueAtTime(0.5f));
            Assert.Equal(10f, anim.GetValueAtTime(1f));
            Assert.Equal(15f, anim.GetValueAtTime(2f));
            // Before the first key the first value holds, and after the last key the last value
            // holds.
            Assert.Equal(0f, anim.GetValueAtTime(-1f));
            Assert.Equal(20f, anim.GetValueAtTime(5f));
            anim.Loop = true;
            // Looping wraps by the duration 3: time 5 becomes 2, giving 15, and time 6.5 becomes
            // 0.5, giving 5.
            Assert.Equal(15f, anim.GetValueAtTime(5f));
            Assert.Equal(5f, anim.GetValueAtTime(6.5f));
        }

        [Fact]
        public void ValueAnimation_SaveToXmlReadsBack()
        {
            // A unique temp file name; the finally block deletes the file even when an assert
            // fails.
            string file = Path.Combine(Path.GetTempPath(), "PxAnimTest_" + System.Guid.NewGuid().ToString("N") + ".xml");
            try {
                Anim(out _, out _).SaveToXml(file);
                ValueAnimation read = new ValueAnimation();
                read.ReadFromXml(file);
                Assert.Equal(new[] { 0f, 1f, 3f }, Times(read));
                Assert.Equal(new[] { 0f, 10f, 20f }, read.Keys.Cast<ValueKey>().Select(k => k.Value));
                Assert.Equal(15f, read.GetValueAtTime(2f));
                File.Delete(file);
                read.ReadFromXml(file); // missing file: keys stay
                Assert.Equal(3, read.Keys.Count);
                ValueAnimation none = new ValueAnimation();
                // Removing the built-in key leaves an animation with no keys to save.
                none.Keys.Remove(none.Keys[0]);
                none.SaveToXml(file);
                read.ReadFromXml(file); // a file with no keys
                // Reading a file with no keys replaces the keys already held. The empty animation
                // then has duration 0 and value 0.
                Assert.Empty(read.Keys);
                Assert.Equal(0f, read.Duration);
                Assert.Equal(0f, read.GetValueAtTime(1f));
            } finally {
                File.Delete(file);
            }
        }

        [Fact]
        public void Vector3Animation_SortsInterpolatesPerAxisAndMeasuresDistance()
        {
            Vector3Animation anim = new Vector3Animation();
            anim.Keys.Add(new Vector3Key(new Vector3(3f, 4f, 0f), 0.5f));
            anim.Keys.Add(new Vector3Key(new Vector3(3f, 4f, 12f), 1f));
            anim.Keys.Add(new Vector3Key(new Vector3(1f, 2f, 0f), 0f));
            // Keys added out of order are sorted by time.
            Assert.Equal(new[] { 0f, 0.5f, 1f }, Times(anim));
            // Time 0.25 is halfway from (1,2,0) to (3,4,0). Time 0.75 is halfway from (3,4,0) to
            // (3,4,12), so z is 6.
            Assert.Equal(new Vector3(2f, 3f, 0f), anim.GetValueAtTime(0.25f));
            Assert.Equal(new Vector3(3f, 4f, 6f), anim.GetValueAtTime(0.75f));
            Assert.Equal(new Vector3(3f, 4f, 12f), anim.GetValueAtTime(1f));
            // Each key's distance is measured to the next key: √(2²+2²) = √8, then 12, and 0 for
            // the last key.
            float[] dist = anim.Keys.Cast<Vector3Key>().Select(k => { k.UpdateDistance(); return k.Distance; }).ToArray();
            Assert.Equal(new[] { (float)System.Math.Sqrt(8), 12f, 0f }, dist);
            Assert.Equal((float)System.Math.Sqrt(8) + 12f, anim.TotalDistance);
            // Keys[2] is the last key. After UpdateKeys the second segment is 6 long.
            anim.Keys[2].Value = new Vector3(3f, 4f, 6f);
            anim.UpdateKeys();
            Assert.Equal((float)System.Math.Sqrt(8) + 6f, anim.TotalDistance);
            // Removing the first key drops its √8 segment from the total.
            anim.Keys.Remove(anim.Keys[0]);
            Assert.Equal(6f, anim.TotalDistance);
        }

        [Fact]
        public void ChangingKeyTimeOrValue_ResortsAndUpdatesNeighbours()
        {
            ValueAnimation anim = Anim(out ValueKey a, out ValueKey b);
            // Moving b to time 0.5 re-sorts it before a, and the duration becomes 1, the time of
            // the last key.
            b.Time = 0.5f;
            Assert.Equal(new[] { 0f, 0.5f, 1f }, Times(anim));
            Assert.Equal(1f, anim.Duration);
            // Time 0.75 is halfway from b (20 at 0.5) to a (10 at 1), giving 15. With a set to 30
            // it gives 25.
            Assert.Equal(15f, anim.GetValueAtTime(0.75f));
            a.Value = 30f;
            Assert.Equal(25f, anim.GetValueAtTime(0.75f));
            // At time -1, a becomes the first key. The duration is the last key's time 0.5, not
            // the span of 1.5.
            a.Time = -1f;
            Assert.Same(a, anim.Keys[0]);
            Assert.Equal(0.5f, anim.Duration);

            Vector3Animation vanim = new Vector3Animation();
            Vector3Key k0 = new Vector3Key(new Vector3(0f, 0f, 0f), 0f), k1 = new Vector3Key(new Vector3(2f, 2f, 2f), 1f);
            vanim.Keys.Add(k0);
            vanim.Keys.Add(k1);
            // Setting a key's value changes the interpolation without re-adding the key: halfway
            // to (4,8,6) is (2,4,3).
            k1.Value = new Vector3(4f, 8f, 6f);
            Assert.Equal(new Vector3(2f, 4f, 3f), vanim.GetValueAtTime(0.5f));
            // k0, moved to time 2, now follows k1. Time 1.5 is halfway from k1 back to the origin,
            // again (2,4,3).
            k0.Time = 2f;
            Assert.Same(k1, vanim.Keys[0]);
            Assert.Equal(new Vector3(2f, 4f, 3f), vanim.GetValueAtTime(1.5f));
            k1.Value = new Vector3(4f, 0f, 6f); // x stays
            Assert.Equal(new Vector3(2f, 0f, 3f), vanim.GetValueAtTime(1.5f));

            // one key left: it holds its own value and the duration ends at it
            ValueAnimation one = Anim(out ValueKey c, out ValueKey d);
            one.Keys.Remove(c);
            one.Keys.Remove(d);
            // Only the built-in key remains, with value 0 at time 0.
            Assert.Equal(0f, one.Duration);
            Assert.Equal(0f, one.GetValueAtTime(0.5f));
            one.Keys[0].Value = 7f;
            one.Loop = true;
            // With a duration of 0, looping still gives the single key's value.
            Assert.Equal(7f, one.GetValueAtTime(0.5f));
            vanim.Keys.Remove(k0);
            // With only k1 at time 1 left, the duration is 1 and there is no segment to measure.
            // After k1 its value holds.
            Assert.Equal(1f, vanim.Duration);
            Assert.Equal(0f, vanim.TotalDistance);
            Assert.Equal(new Vector3(4f, 0f, 6f), vanim.GetValueAtTime(1.5f));
            Vector3Animation single = new Vector3Animation { Loop = true };
            single.Keys.Add(new Vector3Key(new Vector3(1f, 2f, 3f), 0f));
            // A single looping key at time 0 gives its own value at any later time.
            Assert.Equal(new Vector3(1f, 2f, 3f), single.GetValueAtTime(0.5f));
        }

        [Fact]
        public void GetIndexByTime_Edges()
        {
            ValueAnimation anim = Anim(out _, out _);
            // Returns the index of the key that starts the segment holding the time. A time before
            // the first key at 0 gives 0, and a time past the end gives the last index.
            Assert.Equal(0, anim.Keys.GetIndexByTime(-0.1f));
            Assert.Equal(0, anim.Keys.GetIndexByTime(1f)); // a boundary belongs to the key it ends
            // Time 1.5 lies between the keys at 1 and 3, so the index is 1.
            Assert.Equal(1, anim.Keys.GetIndexByTime(1.5f));
            Assert.Equal(2, anim.Keys.GetIndexByTime(3.1f));
            Vector3Animation vanim = new Vector3Animation();
            Assert.Equal(-1, vanim.Keys.GetIndexByTime(1f)); // no keys
            // With no keys the value is the zero vector.
            Assert.Equal(new Vector3(), vanim.GetValueAtTime(1f));
            vanim.Keys.Add(new Vector3Key(new Vector3(1f, 1f, 1f), 1f));
            vanim.Keys.Add(new Vector3Key(new Vector3(2f, 2f, 2f), 2f));
            Assert.Equal(-1, vanim.Keys.GetIndexByTime(0.5f)); // before the first key, not before time 0
            Assert.Equal(new Vector3(), vanim.GetValueAtTime(0.5f));
        }
    }
}
