namespace ObneLin.Behaviors
{
    /// <summary>
    /// The animation a tapped view plays before its command runs.
    /// </summary>
    public enum AnimationType
    {
        Scale
    }
}
