// Stand-in: written from the calls this project makes, not the library's code.
// The code imports these namespaces of the library but uses nothing from them; a namespace exists
// for a using directive only when it holds a type, so each holds one internal marker.
namespace Aspose.Email.Clients { internal static class NamespaceMarker { } }
namespace Aspose.Email.Clients.Exchange { internal static class NamespaceMarker { } }
namespace Aspose.Email.Clients.Exchange.WebService { internal static class NamespaceMarker { } }
namespace Aspose.Email.Clients.Imap { internal static class NamespaceMarker { } }
namespace Aspose.Email.Clients.Pop3 { internal static class NamespaceMarker { } }
namespace Aspose.Email.Mime { internal static class NamespaceMarker { } }
namespace Aspose.Email.Tools { internal static class NamespaceMarker { } }
namespace Aspose.Email.Tools.AddressBookServices { internal static class NamespaceMarker { } }
