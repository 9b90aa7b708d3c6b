/*
 * Plays the hazards of level "1-1": the turret, mine, wind and falling cube. Each test starts with
 * Play, then places the ball from Game.Player at a spot given by Scenes and steps Engine forward.
 * It then checks transforms, rigidbody velocities, component states and the achievements gathered
 * in SteamUserStats. Play resets Engine and points persistentDataPath at a new temp folder, so
 * every test begins from a new world and save.
 */
using System.Linq;
using Assets.Scripts.Objects;
using Example;
using Steamworks;
using UnityEngine;
using Xunit;
using static Tests.Game;

namespace Tests
{
    public class HazardTests
    {
        [Fact]
        public void TurretTracksAVisibleBallAndItsLaserHeatsTheBallToAReset()
        {
            Play("1-1");
            // The gun is the first child of "Turel tower". Its activeSelf is what these tests read
            // as the laser being on or off.
            var gun = GameObject.Find("Turret").transform.FindChild("Turel tower").GetChild(0);
            // With the ball 5 units off in -z, the expected line end is 4.5 and the collider
            // height 5.5, both to one decimal. So the beam's length follows the ball's distance,
            // where the next test expects a full 100 while the ball is off to the side.
            Player.transform.position = Scenes.TurretPlace + new Vector3(0, 0, -5);
            Engine.Run(0.04f);
            Assert.True(gun.gameObject.activeSelf);
            Assert.Equal(4.5f, gun.GetComponent<LineRenderer>().GetPosition(0).z, 1);
            Assert.Equal(5.5f, gun.GetComponent<CapsuleCollider>().height, 1);
            // Eleven more units of run time must be enough for the laser to send the ball back to
            // its local origin and to record LASER_RESET.
            Engine.Run(11);
            Near(Vector3.zero, Player.transform.localPosition);
            Assert.Contains("LASER_RESET", SteamUserStats.Achievements);
            // The gun is expected to be off only one frame after the reset, not in the same step.
            Engine.Frame();
            Assert.False(gun.gameObject.activeSelf);
        }

        [Fact]
        public void TurretTurnsToTheBallUntilAWallOrItsLeavingBringsBackTheSweep()
        {
            Play("1-1");
            var tower = GameObject.Find("Turret").transform.FindChild("Turel tower");
            var gun = tower.GetChild(0);
            // Five units in -x the laser is already on, but its line end is still the full 100.
            // The tower's y angle must grow over the next 0.2 as it turns toward the ball.
            Player.transform.position = Scenes.TurretPlace - new Vector3(5, 0, 0);
            Engine.Run(0.04f);
            Assert.True(gun.gameObject.activeSelf);
            Assert.Equal(100f, gun.GetComponent<LineRenderer>().GetPosition(0).z);
            var heading = tower.localRotation.eulerAngles.y;
            Engine.Run(0.2f);
            Assert.True(tower.localRotation.eulerAngles.y > heading);

            // A wall with only a BoxCollider, halfway between the turret and the ball, turns the
            // gun off within one frame. Destroying it brings the gun back within 0.04.
            var wall = Scenes.Make("Wall", null, typeof(BoxCollider));
            wall.transform.position = Scenes.TurretPlace - new Vector3(2.5f, 0, 0);
            Engine.Frame();
            Assert.False(gun.gameObject.activeSelf);
            Object.Destroy(wall);
            Engine.Run(0.04f);
            Assert.True(gun.gameObject.activeSelf);

            // Lifting the ball 100 units takes it out of reach. The sweep that resumes must turn
            // the y angle the other way, so it has to fall.
            Player.transform.position += new Vector3(0, 100, 0);
            Engine.Frame();
            Assert.False(gun.gameObject.activeSelf);
            heading = tower.localRotation.eulerAngles.y;
            Engine.Run(0.2f);
            Assert.True(tower.localRotation.eulerAngles.y < heading);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TurretSweepsBetweenItsAnglesOrSpins(bool loop)
        {
            Play("1-1");
            var turret = Scenes.Turret(new Vector3(0, 20, 0));
            // MaxAngle is set below MinAngle on purpose. The asserts only bound the angles, so the
            // test holds whichever bound the turret treats as the lower one.
            turret.MaxAngle = 0;
            turret.MinAngle = 20;
            turret.RotationSpeed = 25;
            turret.Loop = loop;
            var angles = Enumerable.Range(0, 120).Select(_ =>
            {
                Engine.Frame();
                var y = turret.transform.FindChild("Turel tower").localRotation.eulerAngles.y;
                // Euler y comes back in 0..360. Mapping values over 180 down makes, for example,
                // 350 read as -10, so a swing below zero shows up as negative.
                return y > 180 ? y - 360 : y;
            }).ToList();
            // Without Loop, no angle may fall below -1.5. With Loop the minimum must fall below
            // it, since spinning carries the tower past zero. In both cases the maximum stays
            // under 21.5.
            Assert.Equal(!loop, angles.Min() > -1.5f);
            Assert.True(angles.Max() < 21.5f);
        }

        [Fact]
        public void MineBlastsLayerTenBodiesInItsRadiusAfterItsDelayThenReloads()
        {
            Play("1-1");
            var mine = GameObject.Find("Mine");
            // The crate has only a Rigidbody and SphereCollider, one unit on the far side of the
            // mine. It is expected to stay still through the blast.
            var crate = Scenes.Make("Crate", null, typeof(Rigidbody), typeof(SphereCollider));
            crate.transform.position = Scenes.MinePlace - new Vector3(1, 0, 0);
            Player.transform.position = Scenes.MinePlace + new Vector3(1, 0, 0);
            // Nothing may move the ball for 5 units of time. Within the next 0.1 it must get (20,
            // 0, 0), pushed along +x, the side it stands on.
            Engine.Run(5);
            Assert.Equal(Vector3.zero, Body.velocity);
            Engine.Run(0.1f);
            Near(new Vector3(20, 0, 0), Body.velocity);
            Assert.Equal(Vector3.zero, crate.GetComponent<Rigidbody>().velocity);
            // The mine's second child turns on with the blast and is expected off again once the
            // mine has reloaded.
            Assert.True(mine.transform.GetChild(1).gameObject.activeSelf);

            // After 1.1 the ball is set at its local origin at rest, which must count as a landing
            // and record MINE_LANDING.
            Engine.Run(1.1f);
            Body.velocity = Vector3.zero;
            Player.transform.localPosition = Vector3.zero;
            Engine.Frame();
            Assert.Contains("MINE_LANDING", SteamUserStats.Achievements);

            Player.transform.position = Scenes.MinePlace + new Vector3(1, 0, 0);
            Engine.Run(4);
            Assert.False(mine.transform.GetChild(1).gameObject.activeSelf);
            Assert.True(mine.GetComponent<BoxCollider>().enabled);
            // The ball waits at the reloaded mine for 1.5, less than the 5 the first blast took,
            // so no push is expected yet.
            Engine.Run(1.5f);
            Assert.Equal(Vector3.zero, Body.velocity);
        }

        [Fact]
        public void WindGustPushesFadesItsSoundAndMarksTheBallForAWindFall()
        {
            Play("1-1");
            var wind = GameObject.Find("Wind");
            var sound = wind.GetComponent<AudioSource>();
            Player.transform.position = Scenes.WindPlace;
            // Up to 500 frames are stepped until the wind's collider turns on; the gust begins at
            // that frame and the body is still at rest.
            for (int i = 0; i < 500 && !wind.GetComponent<Collider>().enabled; i++)
                Engine.Frame();
            Assert.Equal(Vector3.zero, Body.velocity);
            Assert.True(sound.isPlaying);
            Engine.Run(0.04f);
            Assert.True(Body.velocity.z > 0);
            Engine.Run(1);
            // One unit into the gust the volume must have faded into 0.4–0.5. About 2.1 in, the
            // collider is off and the sound stopped near zero.
            Assert.InRange(sound.volume, 0.4f, 0.5f);
            Engine.Run(1.1f);
            Assert.False(wind.GetComponent<Collider>().enabled);
            Assert.False(sound.isPlaying);
            Assert.InRange(sound.volume, 0, 0.05f);
            // Falling just after the gust must count as a wind fall, not only a plain fall.
            Player.transform.position = new Vector3(0, -30, 0);
            Engine.Frame();
            Assert.Contains("WIND_FALL", SteamUserStats.Achievements);
        }

        [Fact]
        public void FallingCubeShakesUnderTheBallThenDropsAndFadesBackIn()
        {
            Play("1-1");
            var cube = GameObject.Find("FallingCube").transform;
            var home = cube.position;
            Player.transform.position = Scenes.CubePlace;
            // The largest offset from home over 50 frames with the ball on the cube must be
            // between 0.001 and 0.2, a small shake. Lifting the ball off returns the cube home
            // within 1.
            var shake = Enumerable.Range(0, 50).Max(_ =>
            {
                Engine.Frame();
                return (cube.position - home).magnitude;
            });
            Assert.InRange(shake, 0.001f, 0.2f);
            Player.transform.position += new Vector3(0, 10, 0);
            Engine.Run(1);
            Near(home, cube.position);

            Player.transform.position = Scenes.CubePlace;
            Engine.Run(4.5f);
            // After 4.5 under the ball the cube must sit 40 to 60 units below home.
            Assert.InRange(cube.position.y, home.y - 60, home.y - 40);
            // The ball is placed at the same offset on the dropped cube for one frame, then sent
            // into the fall area so the cube can come back.
            Player.transform.position = cube.position + Scenes.CubePlace - home;
            Engine.Frame();
            Player.transform.position = new Vector3(0, -30, 0);
            Engine.Run(1.6f);
            Near(home, cube.position, 0.2f);
            // After 1.6 the cube is back within 0.2 of home with _Cutoff at 1. About 2.6 later
            // _Cutoff reaches exactly 0, and the cube stays home.
            Assert.Equal(1f, cube.GetComponent<Renderer>().material.GetFloat("_Cutoff"), 1);
            Engine.Run(2.6f);
            Assert.Equal(0f, cube.GetComponent<Renderer>().material.GetFloat("_Cutoff"));
            Engine.Run(1);
            Near(home, cube.position, 0.2f);
        }
    }
}
