// Stand-in for the Boomlagoon JSON library: the game names its namespace and uses nothing in it.
namespace Boomlagoon.JSON
{
}
