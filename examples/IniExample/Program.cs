using System;
using Settings;

// IniExample <file> <section> <key> [value]: writes the value when one is given, then prints the key's value.
class Program
{
    static void Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("usage: IniExample <file> <section> <key> [value]");
            return;
        }
        Ini ini = new Ini(args[0]);
        // Writing before reading makes the printed value the one just stored.
        if (args.Length > 3)
            ini.WriteString(args[1], args[2], args[3]);
        Console.WriteLine(ini.ReadString(args[1], args[2], ""));
    }
}
