/*
 * Holds per-group audio settings: a music-like flag, a solo flag and a volume multiplier, plus
 * three reserved group indices. GetDefaultNameGroup maps those indices to display names and gives
 * a generic label for any other index.
 */
using System;

namespace OBTAVEL.Audio
{
    [Serializable]
    public struct AudioGroupSettings
    {
        public const int FX = 0;
        public const int VOICE = 1;
        public const int MUSIC = 2;

        public bool isMusicLike;
        public bool isSoloGroup;
        public float volume_multiplier;

        public AudioGroupSettings(bool isMusicLike, bool isSoloGroup, float volume_multiplier)
        {
            this.isMusicLike = isMusicLike;
            this.isSoloGroup = isSoloGroup;
            this.volume_multiplier = volume_multiplier;
        }

        public static string GetDefaultNameGroup(int index)
        {
            switch (index)
            {
                case FX:
                    return "FX";
                case VOICE:
                    return "VOICE";
                case MUSIC:
                    return "MUSIC";
                default:
                    // Any index outside the three constants gets a generic label; for example,
                    // index 5 yields "Id 5".
                    return "Id " + index;
            }
        }
    }
}
