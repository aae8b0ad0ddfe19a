using UnityEngine;

namespace Player
{
    public static class PreviewScene
    {
        public static void Build()
        {
        }
    }
}
