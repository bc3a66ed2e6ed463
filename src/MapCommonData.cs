// Named by AnimatedCharacter and TurretBuilding with "using"; nothing in it is used.
namespace MapCommonData
{
}
