/*
 * Static registry through which code reaches the controller, item and room managers. It also hands
 * out increasing ids, starting at 1 on the first GetUID call.
 */
using PetsM3.UI;
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace PetsM3.UI
{
    public class Main
    {
        public static MainController controller;
        public static ItemsManager items;
        public static RoomsManager rooms;

        public static bool isApplicationQuit;

        private static int uid;

        public static int GetUID()
        {
            uid++;
            return uid;
        }
    }
}
