using Assets.Scripts.CrossPlatformInput;
using UnityEngine;

namespace Assets.Scripts.Player
{
    /// <summary>
    /// Follows the ball from the side its mode names, so that "up" rolls the ball away from the
    /// camera, and turns a quarter around it on the camera buttons.
    /// </summary>
    public class PlayerCamera : MonoBehaviour
    {
        private Transform ball;
        private Vector3 distance;

        public CameraMode CurrentMode { get; private set; }

        public void Init(Ball target, Vector3 cameraDistance, CameraMode mode)
        {
            ball = target.transform;
            distance = cameraDistance;
            UpdateCameraType(mode);
        }

        public void UpdateCameraType(CameraMode mode)
        {
            CurrentMode = mode;
        }

        private void Update()
        {
            if (CustomInput.GetCameraNextButtonDown())
                CurrentMode = (CameraMode)(((int)CurrentMode + 1) % 4);
            else if (CustomInput.GetCameraBackButtonDown())
                CurrentMode = (CameraMode)(((int)CurrentMode + 3) % 4);
        }

        private void LateUpdate()
        {
            // In Back the camera stands on +x, above the ball; each next mode is a quarter turn on.
            transform.position = ball.position - Quaternion.Euler(0, -90 * (int)CurrentMode, 0) * distance;
            transform.rotation = Quaternion.LookRotation(ball.position - transform.position);
        }
    }
}
