namespace OBTAVEL.Audio
{
    /// <summary>
    /// A stream of sound; AudioStream is the one kind.
    /// </summary>
    public interface IAudioStream
    {
    }
}
