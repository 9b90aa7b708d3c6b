namespace Assets.Scripts.Player
{
    /// <summary>The side the camera watches the ball from, a quarter turn apart in this order.</summary>
    public enum CameraMode
    {
        Back, Right, Front, Left
    }
}
