/*
 * Sweeps a turret tower about local Y until a tagged Player enters its trigger with a clear line
 * of sight, then turns the tower toward the player and shows a gun beam sized by a forward
 * raycast. OnTriggerEnter and OnTriggerStay start tracking, Update stops it when sight is blocked,
 * and OnTriggerExit stops it and restores the sweep angle saved on entry. Start finds the tower
 * and gun that every other callback uses, and it keeps the gun's sound volume tied to the saved
 * settings until OnDestroy unsubscribes.
 */
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.Objects
{
    public class Turrel : MonoBehaviour
    {
        public enum RotationSide
        {
            Left,
            Right
        }

        /// <summary>
        /// Divided by 25 in Start to give realSpeed, the degrees per frame passed to RotateTowards;
        /// 5 gives 0.2.
        /// </summary>
        public float RotationSpeed = 5f;

        public float MaxAngle = 360f;

        /// <summary>
        /// Sweep bounds for the local Y angle in degrees; Start swaps them if MaxAngle is the
        /// smaller.
        /// </summary>
        public float MinAngle;
        public float FreeWay = 15f;

        public bool Loop;
        public RotationSide Side;
        public bool WacthBollOutZone;

        private float realSpeed;

        private float speed;
        private LineRenderer towerGunRender;
        private CapsuleCollider towerGunCollider;
        private Transform tower;
        private GameObject towerGun;
        /// <summary>
        /// Target local Y angle of the sweep; unlike eulerAngles it is not wrapped to 0..360, so it
        /// can be negative or above 360.
        /// </summary>
        private float towerAngle;
        private bool isPlayerInRange;
        private Transform player;
        private int playerId;
        private float lastRotation;

        private void Start()
        {
            realSpeed = RotationSpeed / 25f;
            speed = (Side == RotationSide.Left ? -1 : 1) * realSpeed;
            tower = transform.FindChild("Turel tower");
            towerGun = tower.GetChild(0).gameObject;
            towerGunRender = towerGun.GetComponent<LineRenderer>();
            towerGunCollider = towerGun.GetComponent<CapsuleCollider>();
            var audioSource = towerGun.GetComponent<AudioSource>();
            audioSource.volume = SaveManager.CurrentManager.GetSettings().SfxVolume / 5f;
            SaveManager.CurrentManager.SubscribeForNewSettings(UpdateSound);

            towerGun.SetActive(false);

            if (MaxAngle < MinAngle)
            {
                var t = MaxAngle;
                MaxAngle = MinAngle;
                MinAngle = t;
            }

            // The tower starts halfway between the bounds: MinAngle -45 and MaxAngle 45 give 0,
            // and the defaults 0 and 360 give 180.
            tower.localRotation = Quaternion.Euler(0, MinAngle + (MaxAngle - MinAngle) / 2f, 0);
            towerAngle = MinAngle + (MaxAngle - MinAngle) / 2f;
            isPlayerInRange = false;
        }

        private void Update()
        {
            if (isPlayerInRange)
            {
                RaycastHit hit;
                // Line-of-sight check over exactly the distance to the player, with a mask of
                // every layer but 8 and 2; any hit not tagged Player drops tracking.
                if (Physics.Raycast(tower.position, player.transform.position - tower.position, out hit, (player.transform.position - tower.position).magnitude, -1 - (1 << 8) - (1 << 2)) &&
                    hit.collider.tag != "Player")
                {
                    isPlayerInRange = false;
                    // eulerAngles.y is always in 0..360, so when the old angle was not positive
                    // the reading is made negative to stay on that side, e.g. 350 becomes -10.
                    towerAngle = towerAngle > 0 ? tower.localRotation.eulerAngles.y : -(360 - tower.localRotation.eulerAngles.y);
                    towerGun.SetActive(false);
                    return;
                }

                if (Physics.Raycast(tower.position, tower.forward, out hit, 100, -1 - (1 << 8) - (1 << 2)))
                {
                    towerGunRender.SetPosition(0, new Vector3(0, 0, hit.distance));
                    // The capsule's height is the hit distance plus one and its centre sits at
                    // half that, so a hit at 10 gives centre 5.5 and height 11, reaching one unit
                    // past the hit point.
                    towerGunCollider.center = new Vector3(0, 0, (hit.distance + 1) / 2f);
                    towerGunCollider.height = hit.distance + 1;
                }
                else
                {
                    towerGunRender.SetPosition(0, new Vector3(0, 0, 100));
                    towerGunCollider.center = new Vector3(0, 0, 50);
                    towerGunCollider.height = 100;
                }

                var targetRotation = Quaternion.LookRotation((player.position - tower.position));
                // Aiming turns at most realSpeed degrees per frame and is not limited to
                // MinAngle..MaxAngle.
                tower.rotation = Quaternion.RotateTowards(tower.rotation, targetRotation, realSpeed);
            }
            else
            {
                towerAngle += speed;

                // The tower chases the advancing target at the same per-frame limit, so it eases
                // back rather than jumping when towerAngle was restored far from the current
                // rotation.
                tower.localRotation = Quaternion.RotateTowards(tower.localRotation, Quaternion.Euler(0f, towerAngle, 0f),
                    realSpeed);

                // Reverses only once a bound is reached: with MinAngle 0, MaxAngle 90 and step
                // 0.2, the sweep from 45 reaches 90 after 225 frames and turns back; Loop skips
                // the reversal so the tower keeps spinning.
                if (towerAngle <= MinAngle)
                {
                    if (!Loop)
                    {
                        speed = realSpeed;
                    }
                }
                else if (towerAngle >= MaxAngle)
                {
                    if (!Loop)
                    {
                        speed = -realSpeed;
                    }
                }
            }
        }

        public void OnTriggerEnter(Collider collider)
        {
            if (collider.tag == "Player")
            {
                RaycastHit hit;
                if (Physics.Raycast(tower.position, collider.transform.position - tower.position, out hit,
                    (collider.transform.position - tower.position).magnitude, -1 - (1 << 8) - (1 << 2)) &&
                    hit.collider.tag != "Player")
                {
                    return;
                }

                lastRotation = towerAngle;
                isPlayerInRange = true;
                player = collider.transform;
                playerId = collider.GetInstanceID();
                towerGun.SetActive(true);
                towerGunCollider.enabled = true;
            }
        }

        public void OnTriggerExit(Collider collider)
        {
            // Matched by the instance ID stored on entry, so other colliders leaving do not stop
            // tracking.
            if (collider.GetInstanceID() == playerId)
            {
                isPlayerInRange = false;
                towerAngle = lastRotation;
                towerGun.SetActive(false);
                towerGunCollider.enabled = false;
            }
        }

        public void OnTriggerStay(Collider collider)
        {
            if (collider.tag == "Player")
            {
                RaycastHit hit;
                if (Physics.Raycast(tower.position, collider.transform.position - tower.position, out hit,
                    (collider.transform.position - tower.position).magnitude, -1 - (1 << 8) - (1 << 2)) &&
                    hit.collider.tag != "Player")
                {
                    return;
                }

                // Re-acquires a player who stayed in the trigger after Update dropped tracking for
                // blocked sight; lastRotation keeps the value saved on entry.
                if (!isPlayerInRange)
                {
                    isPlayerInRange = true;
                    towerGun.SetActive(true);
                    towerGunCollider.enabled = true;
                    player = collider.transform;
                    playerId = collider.GetInstanceID();
                }
            }
        }

        private void UpdateSound(SaveManager.SettingsParameters settingsParameters)
        {
            var audioSource = towerGun.GetComponent<AudioSource>();
            audioSource.volume = settingsParameters.SfxVolume / 5f;
        }

        private void OnDestroy()
        {
            SaveManager.CurrentManager.Unsubscribe(UpdateSound);
        }
    }
}
