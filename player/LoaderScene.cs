using UnityEngine;

namespace Player
{
    public static class LoaderScene
    {
        public static void Build()
        {
        }
    }
}
