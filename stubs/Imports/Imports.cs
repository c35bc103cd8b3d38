// Stand-in for namespaces that src only imports and uses nothing from: each holds one empty internal class so `using` compiles
// (a nested namespace also brings in its parents: Spine, UnityEngine.Purchasing).
namespace Spine.Unity { internal class ImportOnly { } }
namespace SmartLocalization { internal class ImportOnly { } }
namespace MSGPACK { internal class ImportOnly { } }
namespace GNet { internal class ImportOnly { } }
namespace Vectrosity { internal class ImportOnly { } }
namespace UnityEngine.UI { internal class ImportOnly { } }
namespace UnityEngine.Events { internal class ImportOnly { } }
namespace UnityEngine.Purchasing.Security { internal class ImportOnly { } }
namespace UnityStandardAssets.ImageEffects { internal class ImportOnly { } }
