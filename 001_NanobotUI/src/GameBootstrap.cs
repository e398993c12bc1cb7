using Nanobot.Core;
using UnityEngine;

namespace Nanobot.UI
{
    // Runs before the first scene loads to add the board view.
    public static class GameBootstrap
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Start()
        {
            Commands.CheatsEnabled = true;
            // Keeps a second BoardView from being added when one already exists.
            if (Object.FindAnyObjectByType<BoardView>() != null) return;
            new GameObject("Nanobot").AddComponent<BoardView>();
        }
    }
}
