/*
 * Wraps UnityEngine.Input so the rest of the game reads named axes and buttons from one place; the
 * names must exist in the project's input settings.
 */
using UnityEngine;

namespace Assets.Scripts.CrossPlatformInput
{
    /// <summary>
    /// The game's controls over UnityEngine.Input: the move axes and the jump, camera and cancel
    /// buttons.
    /// </summary>
    public static class CustomInput
    {
        public static float GetXAxis()
        {
            return Input.GetAxis("Horizontal");
        }

        public static float GetYAxis()
        {
            return Input.GetAxis("Vertical");
        }

        public static bool GetJumpButtonDown()
        {
            // GetButtonDown is true only in the frame the button goes down.
            return Input.GetButtonDown("Jump");
        }

        public static bool GetCameraBackButtonDown()
        {
            return Input.GetButtonDown("CameraBack");
        }

        public static bool GetCameraNextButtonDown()
        {
            return Input.GetButtonDown("CameraNext");
        }

        public static bool GetCancelButtonDown()
        {
            return Input.GetButtonDown("Cancel");
        }
    }
}
