// Namespaces that the scripts import but that hold nothing they use.
namespace SimpleJSON {}
namespace Manage {}
namespace TorroVex.Managers {}
namespace TorroVex.Game.UI {}
namespace DALTETEC.Audio {}
namespace DALTETEC.Currency {}
namespace DALTETEC.Environment {}
namespace DALTETEC.Game {}
namespace DALTETEC.Localization {}
namespace DALTETEC.UI {}
