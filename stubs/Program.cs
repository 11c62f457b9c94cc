// The start, a stand-in for Visual Studio: it opens a C++ project of the files named after
// the command, loads the add-in and executes the command.
using System;
using System.Linq;
using EnvDTE;
using Extensibility;

namespace VSAutoVer.Stubs
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			Dte dte = new Dte();
			dte.OpenCppProject(args.Skip(1).ToArray());
			Array custom = null;
			new Connect().OnConnection(Stand.For(typeof(_DTE), dte), ext_ConnectMode.ext_cm_Startup, null, ref custom);
			dte.ExecuteCommand(args[0]);
		}
	}
}
