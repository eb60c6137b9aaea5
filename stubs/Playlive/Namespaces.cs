// Stand-in for the rest of the Playlive SDK's namespace layout: namespaces that src files import
// but take nothing from. Each holds only an internal marker, so nothing here can be called.
namespace Selrolor.Playlive.Account { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.API { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Authentication { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Common { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Common.DTO { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Common.JSON { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Common.SharedEnums.Auth.ApiData { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Configuration { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Core { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Entities.Responses { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Enums { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Extensions { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Models { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.PlayEvents { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Protocol.JSON { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Request.BestHttp { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Responses { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Services.Requests { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Services.Serialization { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Services.Serialization.JSON { internal static class NamespaceMarker { } }
namespace Selrolor.Playlive.Services.UI { internal static class NamespaceMarker { } }
