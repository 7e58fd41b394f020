// The grading program's files import these namespaces and use nothing from them; each holds one empty
// class so that the imports resolve.
namespace Prirelin.Net.Entities.Queues
{
    public static class QueuesNamespace { }
}

namespace Prirelin.Net.Entities.Enums
{
    public static class EnumsNamespace { }
}

namespace Prirelin.Net.Configs
{
    public static class ConfigsNamespace { }
}
