/*
 * Rolls the player ball with impulse torque from CustomInput, turned to match the camera mode, and
 * handles jumping, air steering, riding platforms, a value that rises inside Gun triggers and
 * resets the ball at MaxTempreche, and pickups, falls and the finish through tagged triggers.
 * OnCollisionStay sets isGrounded, which FixedUpdate reads and then clears each step. Wind sets
 * FallAfter, run on a fall unless a grounded contact clears it first, and Mine sets
 * CollisionEnter, run once on the next grounded contact. Settings changes toggle the jelly squash
 * until OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using Assets.Scripts.CrossPlatformInput;
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.Player
{
    [RequireComponent(typeof(PointManager))]
    public class Ball : MonoBehaviour
    {
        public Transform JelleMainBody;
        public Transform JelleAtachedBody;
        public Transform RenderBallObject;
        public PointManager PointManager { get; private set; }
        public CameraMode InitialMode;

        private Vector3 cameraDistance = new Vector3(-10, -10, 0);
        public float MovePower = 5f;
        public float JumpPower = 3f;
        /// <summary>
        /// Lerp factor per fixed step used to damp spin when there is no input; 0.2 removes a fifth
        /// of the angular velocity each step.
        /// </summary>
        public float StopPower = 0.2f;
        public float JumpMovePower = 0.1f;
        public float JumpMaxSpeed = 12;

        public float MaxTempreche = 100;

        private float raycastLength;
        private Transform transform;
        private Rigidbody rigidbody;
        private PlayerCamera camera;
        private Material material;
        private BallSound ballSound;
        private BallInterfaceController interfaceController;

        private bool isGrounded;
        /// <summary>
        /// Instance ID of the last platform collider under the ball with its Platform component, so
        /// GetComponent runs only when the ball moves onto a different collider.
        /// </summary>
        private KeyValuePair<int, Platform> cachingPlatform;

        public System.Action CollisionEnter;
        public System.Action FallAfter;

        public bool IsJelle = true;

        /// <summary>
        /// Rises by 20 per second inside Gun triggers and falls by 10 per second in Update;
        /// reaching MaxTempreche resets the ball.
        /// </summary>
        private float currentTempreche;

        private void Start()
        {
            transform = GetComponent<Transform>();
            PointManager = GetComponent<PointManager>();
            ballSound = GetComponent<BallSound>();
            rigidbody = GetComponent<Rigidbody>();
            interfaceController = new BallInterfaceController();
            interfaceController.UpdateScore(PointManager.PointCount, PointManager.TimeCount);

            camera = Camera.main.gameObject.AddComponent<PlayerCamera>();
            camera.Init(this, cameraDistance, InitialMode);

            raycastLength = GetComponent<SphereCollider>().radius + 0.3f;

            SaveManager.CurrentManager.SubscribeForNewSettings(SetUpJelle);
            SetUpJelle(SaveManager.CurrentManager.GetSettings());

            currentTempreche = 0;
            material = RenderBallObject.GetChild(0).GetComponent<Renderer>().material;
            // Caps spin at MovePower on Average difficulty and 1.25 times it otherwise, so 5 gives
            // 5 or 6.25.
            rigidbody.maxAngularVelocity = MovePower*
                                           ((SaveManager.CurrentManager.GetSettings().Difficult == SaveManager.DifficultLevel.Average)
                                               ? 1.0f
                                               : 1.25f);
        }

        private void Update()
        {
            if (currentTempreche >= MaxTempreche)
            {
                AchivementManager.Instance.ResetByLazer();
                ResetBall();
            }
            if (currentTempreche > 0)
            {
                currentTempreche -= Time.deltaTime * 10;
                // Green and blue fall as the value grows, tinting the ball red: 50 of 100 gives
                // (1, 0.5, 0.5).
                var newRedComponent = System.Math.Max(0, 1f - (currentTempreche / MaxTempreche));
                material.color = new Color(1, newRedComponent, newRedComponent);
            }

            if (IsJelle)
            {
                // Squashes the render by the gap between the two jelly bodies, a quarter of the
                // vertical gap and an eighth of each horizontal one: a gap of (0.8, -0.4, 0) gives
                // scale (0.9, 1.1, 1).
                var delta = JelleMainBody.position - JelleAtachedBody.position;
                delta.x = delta.x / 8f;
                delta.z = delta.z / 8f;
                delta.y = delta.y / 4;
                RenderBallObject.localScale = Vector3.one - delta;
            }

            RenderBallObject.position = transform.position;
            RenderBallObject.GetChild(0).rotation = transform.rotation;
            JelleMainBody.position = transform.position;

            if (PointManager.timeCount <= 0)
            {
                ResetBall(true);
            }
        }

        private void FixedUpdate()
        {
            interfaceController.UpdateScore(PointManager.PointCount, PointManager.TimeCount);

            var moveDirection = Vector3.zero;

            var xAxis = CustomInput.GetXAxis();
            var zAxis = CustomInput.GetYAxis();

            // Each mode turns the input (x, z) by a multiple of 90 degrees about Y: Back keeps it,
            // Right, Front and Left turn it a quarter, half and three quarters round; any other
            // mode throws.
            if (!Mathf.Approximately(xAxis, 0) || !Mathf.Approximately(zAxis, 0))
            {
                switch (camera.CurrentMode)
                {
                    case CameraMode.Back:
                        moveDirection = new Vector3(xAxis, 0, zAxis)*MovePower;
                        break;
                    case CameraMode.Right:
                        moveDirection = new Vector3(-zAxis, 0, xAxis)*MovePower;
                        break;
                    case CameraMode.Front:
                        moveDirection = new Vector3(-xAxis, 0, -zAxis)*MovePower;
                        break;
                    case CameraMode.Left:
                        moveDirection = new Vector3(zAxis, 0, -xAxis)*MovePower;
                        break;
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
                // Torque about axis (a, 0, c) rolls the ball toward (-c, 0, a), the same turn the
                // air steering below applies.
                rigidbody.AddTorque(moveDirection, ForceMode.Impulse);
            }

            if (System.Math.Abs(xAxis)<0.01f && System.Math.Abs(zAxis) <0.01f)
            {
                rigidbody.angularVelocity = Vector3.Lerp(rigidbody.angularVelocity, Vector3.zero, StopPower);
            }

            if (!isGrounded)
            {
                if (new Vector2(rigidbody.velocity.x, rigidbody.velocity.z).magnitude < JumpMaxSpeed)
                {
                    // Normalize leaves a zero vector at zero, so with no input there is no air
                    // push; torque (0, 0, 1) gives a push along (-1, 0, 0), the way the ball would
                    // roll.
                    moveDirection.Normalize();
                    rigidbody.AddForce(new Vector3(-moveDirection.z, 0, moveDirection.x) * JumpMovePower);
                }
            }

            RaycastHit hit;
            // Mask of every layer but 8 and 2; a hit lets the ball jump even in a step with no
            // grounded contact reported.
            var groundAfterExit = Physics.Raycast(transform.position, Vector3.down, out hit, raycastLength, -1 - (1 << 8) - (1 << 2));

            if (CustomInput.GetJumpButtonDown())
            {
                if (isGrounded || groundAfterExit)
                {
                    var v = rigidbody.velocity;
                    v.y = JumpPower;
                    rigidbody.velocity = v;
                }
            }

            if (groundAfterExit && hit.collider.gameObject.tag == "Platform")
            {
                if (cachingPlatform.Key != hit.collider.GetInstanceID())
                {
                    cachingPlatform = new KeyValuePair<int, Platform>(hit.collider.GetInstanceID(), hit.collider.GetComponent<Platform>());
                }

                // Per axis, keeps whichever of the ball's and the platform's velocity has the
                // larger magnitude: ball x 1 and platform x -3 give -3, so a faster platform
                // carries the ball while the ball's own faster motion is kept.
                rigidbody.velocity = new Vector3(Mathf.Abs(rigidbody.velocity.x) > Mathf.Abs(cachingPlatform.Value.Velocity.x) ? rigidbody.velocity.x : cachingPlatform.Value.Velocity.x,
                                                Mathf.Abs(rigidbody.velocity.y) > Mathf.Abs(cachingPlatform.Value.Velocity.y) ? rigidbody.velocity.y : cachingPlatform.Value.Velocity.y,
                                                    Mathf.Abs(rigidbody.velocity.z) > Mathf.Abs(cachingPlatform.Value.Velocity.z) ? rigidbody.velocity.z : cachingPlatform.Value.Velocity.z); 
            }

            ballSound.IsGrounded = isGrounded;
            // OnCollisionStay runs after this physics step, so clearing the flag here makes it
            // reflect only the latest step's contacts.
            isGrounded = false;
        }

        private void ResetBall(bool resetByTime = false)
        {
            material.SetColor("_Color", new Color(1, 1, 1));
            currentTempreche = 0;
            camera.UpdateCameraType(InitialMode);
            ballSound.Respawn();
            transform.localPosition = Vector3.zero;
            if (IsJelle)
            {
                JelleMainBody.localPosition = Vector3.zero;
                JelleAtachedBody.localPosition = Vector3.zero;
            }
            rigidbody.velocity = Vector3.zero;
            PointManager.Reset(resetByTime);
        }

        private void SetUpJelle(SaveManager.SettingsParameters parameters)
        {
            IsJelle = parameters.JellyBall;
            RenderBallObject.localScale = Vector3.one;
        }

        private void OnTriggerEnter(Collider enterCollider)
        {
            CheckTriggerEnter(enterCollider);
        }

        private void OnTriggerStay(Collider stayCollider)
        {
            CheckTriggerStay(stayCollider);
        }

        private void OnCollisionStay(Collision collisionInfo)
        {
            // Counts as ground only when the first contact lies more than half of raycastLength
            // below the centre: a radius of 0.5 gives raycastLength 0.8, so lower than 0.4 below.
            if (collisionInfo.contacts[0].point.y < transform.position.y - (raycastLength / 2f))
            {
                // Landing cancels the pending fall callback and fires the landing callback exactly
                // once.
                FallAfter = null;
                isGrounded = true;
                if (CollisionEnter != null)
                {
                    CollisionEnter();
                    CollisionEnter = null;
                }
            }
        }

        private void CheckTriggerEnter(Collider enterCollider)
        {
            switch (enterCollider.tag)
            {
                case "FallArea":
                    // FallAfter runs at most once per fall, and CollisionEnter is dropped so a
                    // landing after the respawn does not fire it.
                    if (FallAfter != null)
                    {
                        FallAfter();
                        FallAfter = null;
                    }
                    CollisionEnter = null;
                    AchivementManager.Instance.Fall();
                    ResetBall();
                    break;
                case "Point":
                    PointManager.GetPoint(enterCollider);
                    ballSound.Point();
                    break;
                case "Time":
                    PointManager.GetTime(enterCollider);
                    ballSound.Time();
                    break;
                case "Finish":
                    PointManager.SavePoints();
                    SaveManager.CurrentManager.OpenNewLevelAfterFinishCurrent();
                    interfaceController.ShowNextLevelPanel(PointManager.PointCount, PointManager.TimeCount);
                    break;
            }
        }

        private void CheckTriggerStay(Collider stayCollider)
        {
            switch (stayCollider.tag)
            {
                case "Gun":
                    // Added each physics step while inside; against the decay of 10 per second in
                    // Update, a MaxTempreche of 100 is reached after about ten seconds of
                    // exposure.
                    currentTempreche += Time.deltaTime * 20;
                    break;
            }
        }

        private void OnDestroy()
        {
            SaveManager.CurrentManager.Unsubscribe(SetUpJelle);
        }
    }
}
