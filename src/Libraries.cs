/// <summary>
/// Names the four library objects the test scene builds, indexed by value.
/// </summary>
public enum Libraries {gamesWorkshop, playboy, gaming00, everything};
