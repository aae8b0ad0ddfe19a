using UnityEngine;

namespace Player
{
    public static class LoginScene
    {
        public static void Build()
        {
        }
    }
}
