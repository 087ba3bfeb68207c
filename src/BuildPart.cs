/// <summary>
/// Enumerations for draw modes, part categories and part types; one name can carry different
/// numbers in different enums, such as armor, which is 1 in PartCategories but 2 in partTypes.
/// </summary>
public static class BuildPart
{
    public enum DrawType
    {
        movement = 0,
        weapon = 1,
        utility = 2
    }
    public enum PartCategories
    {
        all = 0,
        armor = 1,
        structure = 2,
        weapon = 3,
        essential = 4,
        lift = 5,
        ballast = 6,
        propulsion = 7,
        control = 8,
        rudder = 9,
        engine = 10,
        tools = 11,
        utilities = 12,
        ladder = 13,
        turret = 14
    }

    public enum partTypes
    {
        /// <summary>
        /// partTypes starts at 1, so no part type has the value 0.
        /// </summary>
        structure = 1,
        armor = 2,
        ladder = 3,
        lift = 4,
        control = 5,
        propulsion = 6,
        weapon = 7,
        rudder = 8,
        ballast = 9,
        engine = 10,
        cargo = 11
    }
}
