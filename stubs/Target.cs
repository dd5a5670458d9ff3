// Stand-in for the target program NAME.exe that Updater.exe keeps current (the real one is another product).
// It only records that it was started; its file version is set when it is built, for example:
//   echo '[assembly: System.Reflection.AssemblyFileVersion("1.0.0")]' > version.cs
//   mcs -out:demo.exe stubs/Target.cs version.cs
using System;
using System.IO;

public static class Target
{
    public static void Main()
    {
        File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "started.txt"), "");
    }
}
