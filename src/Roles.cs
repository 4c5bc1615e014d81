/*
 * Role is a flags enum with one bit per kitchen station, so a single int can hold any set of them.
 * Roles turns a role into a display label and a hint, turns a mask into a readable list, and maps
 * a recipe type to the role that cooks it.
 */
using System.Linq;

namespace BoardRoles
{
    [System.Flags]
    public enum Role
    {
        None = 0,
        /// <summary>
        /// Each role is its own bit, so masks combine: FryCook | Baker is 1 + 4 = 5.
        /// </summary>
        FryCook = 1 << 0,
        SoupCook = 1 << 1,
        Baker = 1 << 2,
        Bartender = 1 << 3,
        Grinder = 1 << 4,
    }

    public static class Roles
    {
        /// <summary>
        /// The order here sets the order of names in List and of the role toggles in the window.
        /// </summary>
        public static readonly Role[] All =
        {
            Role.FryCook, Role.SoupCook, Role.Baker, Role.Bartender, Role.Grinder,
        };

        public static string Label(Role r)
        {
            switch (r)
            {
                case Role.FryCook: return "Fry cook";
                case Role.SoupCook: return "Soup cook";
                case Role.Baker: return "Baker";
                case Role.Bartender: return "Bartender";
                case Role.Grinder: return "Grinder";
                // Values with no case, such as a combined mask, fall back to the enum's own name
                // text.
                default: return r.ToString();
            }
        }

        public static string Hint(Role r)
        {
            switch (r)
            {
                case Role.FryCook: return "fried dishes";
                case Role.SoupCook: return "soups, stews, boiled dishes";
                case Role.Baker: return "breads, pies, baked dishes";
                case Role.Bartender: return "drinks";
                case Role.Grinder: return "tartars, applesauce, candies";
                default: return "";
            }
        }

        public static string List(Role mask)
        {
            // Keeps each role whose bit is set in the mask: mask 9 gives "Fry cook, Bartender".
            var names = All.Where(r => (mask & r) != 0).Select(Label).ToArray();
            return names.Length == 0 ? "no roles" : string.Join(", ", names);
        }

        // Which role cooks a recipe of this type.
        public static Role FromRecipeType(RecipeData.Type t)
        {
            switch (t)
            {
                case RecipeData.Type.Fry: return Role.FryCook;
                case RecipeData.Type.Soup: return Role.SoupCook;
                case RecipeData.Type.Pie: return Role.Baker;
                case RecipeData.Type.Drink: return Role.Bartender;
                case RecipeData.Type.Candy: return Role.Grinder;
                // Recipe types with no case map to None, which no player can hold.
                default: return Role.None;
            }
        }
    }
}
