/*
 * Wraps one shared Random; Rand(num) returns an integer from 0 to num-1.
 */
using System;

namespace FighterGame
{
    public static class randomize {

        private static Random random = new Random();

        public static int Rand(int num)
        {
            return random.Next(num);
        }
    }
}
