/*
 * Immutable, value-compared record holding one pot kind's id, display text, capacity, light, heat,
 * power need and Faster value.
 */
namespace FarmHub.Core;

public sealed record PotKind(int Id, string Name, string Icon, int Capacity, float Light, float Heat, bool NeedsPower, float Faster);
