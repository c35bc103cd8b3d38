// Stand-in for DOTween namespaces that src only imports: nothing from them is used (DG.Tweening.Core holds the getter/setter delegates).
namespace DG.Tweening.Plugins.Core.PathCore { internal class ImportOnly { } }
namespace DG.Tweening.Plugins.Options { internal class ImportOnly { } }
