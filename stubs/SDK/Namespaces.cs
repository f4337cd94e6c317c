// Stand-in for SDK and server namespaces that src/ only imports (no member of them is used).
namespace Fabric {}
namespace Soomla.Upgrades {}
namespace P31RestKit {}
namespace Com.P31.SerializationAssistant {}
namespace LanritroGamecenter {}
namespace LanritroRest {}
namespace LanritroRest.Messages {}
namespace UberLogger {}
namespace UberHash {}
namespace Uberstrike {}
namespace Server {}
namespace Card {}
namespace BalanceData {}
namespace Shared {}
namespace GP {}
