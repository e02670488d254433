/*
 * Runs straight through with no input. Keys are added to both animations and the vector keys get
 * their distances. Each animation is then sampled with Loop off and then on. Finally the value
 * animation goes through a temp XML file into a fresh instance, whose keys are printed.
 */
using System;
using System.IO;
using PxAnim;
using UnityEngine;

// PxAnim example: values of a ValueAnimation and a Vector3Animation at a few times (looped and not),
// then the value animation saved to XML and read back.
class Program {
    static void Main() {
        ValueAnimation anim = new ValueAnimation(); // starts with a key: value 0 at time 0
        anim.Keys.Add( new ValueKey( 10, 1 ) );
        anim.Keys.Add( new ValueKey( 4, 2 ) );

        Vector3Animation vecAnim = new Vector3Animation();
        vecAnim.Keys.Add( new Vector3Key( new Vector3( 0, 0, 0 ), 0 ) );
        vecAnim.Keys.Add( new Vector3Key( new Vector3( 3, 4, 0 ), 0.5f ) );
        // The segments between these points are 5 long, (3, 4, 0), and 12 long, (0, 0, 12).
        vecAnim.Keys.Add( new Vector3Key( new Vector3( 3, 4, 12 ), 1 ) );
        foreach ( Vector3Key key in vecAnim.Keys ) {
            key.UpdateDistance();
            Console.WriteLine( "Vector3 key at " + key.Time + ": " + key.Value + ", distance to next " + key.Distance );
        }

        foreach ( bool loop in new[] { false, true } ) {
            anim.Loop = vecAnim.Loop = loop;
            Console.WriteLine( "Loop " + loop + " (durations " + anim.Duration + " and " + vecAnim.Duration + ")" );
            // Times 1.5 and 2.5 lie past the vector animation's last key at time 1, and 2.5 lies
            // past the value animation's last key at time 2, so these samples show how each
            // animation handles Loop.
            foreach ( float t in new[] { 0.25f, 0.75f, 1.5f, 2.5f } ) {
                Console.WriteLine( "  t=" + t + "\tvalue " + anim.GetValueAtTime( t ) + "\tvector " + vecAnim.GetValueAtTime( t ) );
            }
        }

        string file = System.IO.Path.Combine( System.IO.Path.GetTempPath(), "PxAnim_Example.xml" );
        anim.SaveToXml( file );
        Console.WriteLine( "Saved " + file + ":" );
        Console.WriteLine( File.ReadAllText( file ) );

        ValueAnimation read = new ValueAnimation();
        read.ReadFromXml( file );
        Console.WriteLine( "Read back " + read.Keys.Count + " keys:" );
        foreach ( ValueKey key in read.Keys ) {
            Console.WriteLine( "  time " + key.Time + "\tvalue " + key.Value );
        }
    }
}
