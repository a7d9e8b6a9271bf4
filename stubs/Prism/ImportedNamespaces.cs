// Stand-in for Prism namespaces the app imports but takes nothing from: each holds one empty marker so the using compiles.
namespace Prism.Events
{
    public interface IEventAggregator
    {
    }
}

namespace Prism.AppModel
{
    public interface IApplicationLifecycleAware
    {
    }
}
