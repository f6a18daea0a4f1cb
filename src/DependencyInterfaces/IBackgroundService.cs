/*
 * Declares a platform hook that takes a save task and runs it in the background.
 */
using System.Threading.Tasks;

namespace ObnoLin.DependencyInterfaces
{
    public interface IBackgroundService
    {
        Task RunBackgroundSave(Task task);
    }
}
