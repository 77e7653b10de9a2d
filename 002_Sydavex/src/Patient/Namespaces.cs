// Namespaces that the health profile and questionnaire pages import; none of their types is used.
namespace Sydavex.Utilities { }
namespace Sydavex.Telemedicine.Enums { }
namespace Sydavex.Telemedicine.Models { }
namespace Sydavex.Api { }
namespace Sydavex.Localization { }
