/*
 * Declares a platform lookup that turns an audio file name into a path.
 */
namespace ObnoLin.DependencyInterfaces
{
    public interface IPathService
    {
        string GetAudioFilePath(string filename);
    }
}
