/*
 * Holds a named person's formula and gender, with enums for gender and for a solar or lunar type.
 */
namespace SoulFormula.Core
    {
    public sealed class Person
        {
        public string Name;
        public Formula Formula;
        public Gender Gender;
        }

    public enum Gender
        {
        Unspecified, Male, Female
        }

    public enum PersonType
        {
        Unspecified, Solar, Lunar
        }
    }
