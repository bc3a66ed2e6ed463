// Stand-in for the A* pathfinding plug-in's bundled JSON and zip libraries: the game names the namespaces and uses nothing in them.
namespace Pathfinding.Serialization.JsonFx
{
}

namespace Pathfinding.JsonFx.Json
{
}

namespace Pathfinding.Ionic.Zip
{
}
