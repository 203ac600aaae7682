/*
 * Crime codes as byte constants, from Null at 0 to Trespassing at 15, usable directly wherever a
 * byte is expected. Every value is distinct, so a new code needs the next free number, 16.
 */
namespace LanvaTor.Utility
{
    public static class CrimeIndex
    {
        public const byte Null = 0;
        public const byte Obstruction = 1;
        public const byte Intoxication = 2;
        public const byte Intimidation = 3;
        public const byte DUI = 4;
        public const byte Contraband = 5;
        public const byte AutoTheft = 6;
        public const byte Theft = 7;
        public const byte Assault = 8;
        public const byte PrisonBreak = 9;
        public const byte ArmedAssault = 10;
        public const byte Bombing = 11;
        public const byte Robbery = 12;
        public const byte Murder = 13;
        public const byte NoLicense = 14;
        public const byte Trespassing = 15;
    }
}
