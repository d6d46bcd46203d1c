// Stand-in for the JigLibX physics library: the root, Math, Utils and Vehicles namespaces.
// The game only names them in using directives, so they stay empty.
namespace JigLibX { }
namespace JigLibX.Math { }
namespace JigLibX.Utils { }
namespace JigLibX.Vehicles { }
