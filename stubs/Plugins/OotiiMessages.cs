// Stand-in for the ootii message dispatcher: the game names its namespace and sends no message through it.
namespace com.ootii.Messages
{
}
