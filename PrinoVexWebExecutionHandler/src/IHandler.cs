using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// A handler that migrates one kind of resource: the program builds it, calls Initialize,
    /// hands it the context of the command that started it, then Start; Pause, Resume and Stop act
    /// on a running Start.
    /// </summary>
    public interface IHandler<TResource, TResourceJob>
        where TResource : Resource
        where TResourceJob : ResourceJob, new()
    {
        IHandler<TResource, TResourceJob> Initialize();

        void SetHandlerContext(HandlerContext HandlerContext);

        void ReloadSettings();

        void Start(HandlerStartParams HandlerStartParams);

        void Pause();

        void Resume();

        void Stop();
    }
}
