// Namespaces that files import and that hold no type of this slice.
namespace Quavolia.Shared.Collections { }
namespace Quavolia.Shared.Messaging.LifeCycle { }
namespace Quavolia.Shared.Messaging.Mime { }
namespace Quavolia.Shared.Game { }
namespace Quavolia.Encoding { }
