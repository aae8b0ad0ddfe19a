using UnityEngine;

namespace Player
{
    public static class AppWide
    {
        public static void Build()
        {
        }
    }
}
