// Named by userDataObject with "using"; nothing in it is used.
namespace ModeSword
{
}
