/*
 * Describes enemy settings for three difficulty levels. GetDifficulty builds a fresh Difficulty
 * with health, shield, speed, turning and a firing range and angle for each gun, and
 * GetDifficultyName maps the same level numbers to display names. All three levels share the same
 * four gun entries.
 */
using System;
using System.Collections.Generic;

namespace AssemblyCSharp {
    public class DifficultyGun
    {

        public int gunIndex = 0;
        public float fireBelowDistance = 0f;
        public float fireBelowAngle = 0f;

        public DifficultyGun(int index, float fbelowDist, float fbelowAng) {
            gunIndex = index;
            fireBelowDistance = fbelowDist;
            fireBelowAngle = fbelowAng;
        }
    }

    public class Difficulty {

        public static int DifficultyCount = 3;

        public enum Levels { Hard, Harder, Insane }


        public float health;
        public float shield;
        public float maxSpeed;
        public float rotationAcceleration;
        public List<DifficultyGun> guns = new List<DifficultyGun>();


        public static String GetDifficultyName(int level)
        {
            switch (level)
            {
                // Only levels 1 and 2 have their own names; 0 and any other number fall through to
                // Hard.
                case 1:
                    return "Harder";
                case 2:
                    return "Insane";
            }
            return "Hard";
        }

        public static String GetDifficultyName(Levels level)
        {
            // This works because the enum values Hard, Harder and Insane are 0, 1 and 2, matching
            // the int cases.
            return GetDifficultyName((int)level);
        }

        public static Difficulty GetDifficulty(int level)
        {
            // Every call returns a new instance with its own gun list, so callers can change one
            // without touching another.
            Difficulty dif = new Difficulty();
            switch (level)
            {
                // The default branch serves level 0 and any out-of-range number, so unknown levels
                // get Hard's values.
                default:
                    dif.health = 100f;
                    dif.shield = 0.0f;
                    dif.maxSpeed = 0.7f;
                    dif.rotationAcceleration = 0.3f;

                    dif.guns.AddRange(new DifficultyGun[] {
                        new DifficultyGun(0, 12f, 10f), 
                        new DifficultyGun(1, 15f, 10f),
                        new DifficultyGun(2, 10f, 15f),
                        new DifficultyGun(3, 15f, 10f)});

                    break;

                case 1:
                    dif.health = 100f;
                    dif.shield = 50.0f;
                    dif.maxSpeed = 0.7f;
                    dif.rotationAcceleration = 0.3f;

                    dif.guns.AddRange(new DifficultyGun[] {
                        new DifficultyGun(0, 12f, 10f), 
                        new DifficultyGun(1, 15f, 10f),
                        new DifficultyGun(2, 10f, 15f),
                        new DifficultyGun(3, 15f, 10f)});

                    break;
                // Insane differs from Harder by a full shield, a higher max speed and faster
                // rotation.
                case 2:
                    dif.shield = 100.0f;
                    dif.health = 100f;
                    dif.maxSpeed = 1.0f;
                    dif.rotationAcceleration = 0.4f;

                    dif.guns.AddRange(new DifficultyGun[] {
                        new DifficultyGun(0, 12f, 10f), 
                        new DifficultyGun(1, 15f, 10f),
                        new DifficultyGun(2, 10f, 15f),
                        new DifficultyGun(3, 15f, 10f)});

                    break;
            }

            return dif;
        
        }
    }
}
