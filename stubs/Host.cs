// A stand-in for Visual Studio, which does not run here: plain objects do the host's work, and Stand
// lets each answer for an EnvDTE or VCProjectEngine interface.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using EnvDTE;
using Microsoft.VisualStudio.VCProjectEngine;

namespace VSAutoVer.Stubs
{
	// Each call goes to the plain object's member of that name, less any get_.
	public class Stand : RealProxy
	{
		private object target;

		private Stand(Type type, object target) : base(type)
		{
			this.target = target;
		}

		public static object For(Type type, object target)
		{
			return new Stand(type, target).GetTransparentProxy();
		}

		public override IMessage Invoke(IMessage message)
		{
			IMethodCallMessage call = (IMethodCallMessage)message;
			string name = call.MethodName.Replace("get_", "");
			BindingFlags flags = BindingFlags.InvokeMethod | BindingFlags.GetProperty | BindingFlags.GetField;
			object result = target.GetType().InvokeMember(name, flags, null, target, call.Args);
			// A plain object returned for an interface answers as that interface.
			Type type = ((MethodInfo)call.MethodBase).ReturnType;
			if( type.IsInterface && result != null && ! type.IsInstanceOfType(result) )
				result = For(type, result);
			return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
		}
	}

	// Stands for _DTE, and for its Solution, SourceControl, Commands and Events.
	public class Dte
	{
		public Items Documents = new Items { ItemType = typeof(Document) };
		public Items Projects = new Items { ItemType = typeof(Project) };
		public bool IsOpen = true;
		// Items under source control: true when checked out.
		public Dictionary<string, bool> Scc = new Dictionary<string, bool>();
		private HostCommand[] commands = { new HostCommand { Name = "Build.BuildSolution", ID = 882 }, new HostCommand { Name = "Build.RebuildSolution", ID = 883 } };

		public Dte Solution, SourceControl, Commands, Events;

		public Dte()
		{
			Solution = SourceControl = Commands = Events = this;
		}

		public bool IsItemUnderSCC(string item)
		{
			return Scc.ContainsKey(item);
		}

		public bool IsItemCheckedOut(string item)
		{
			return Scc[item];
		}

		public HostCommand Item(string name, int id)
		{
			return Array.Find(commands, command => command.Name == name);
		}

		public HostCommand CommandEvents(string guid, int id)
		{
			return Array.Find(commands, command => command.ID == id);
		}

		public void ExecuteCommand(string name)
		{
			Item(name, -1).Execute();
		}

		// Adds a C++ project holding these files to the solution.
		public void OpenCppProject(params string[] paths)
		{
			Items files = new Items { ItemType = typeof(VCFile) };
			foreach( string path in paths )
				files.All.Add(new ProjectFile { Name = Path.GetFileName(path), ItemName = Path.GetFileName(path), FullPath = Path.GetFullPath(path) });
			Projects.All.Add(new HostProject { Object = Stand.For(typeof(VCProject), files) });
		}
	}

	// Stands for Documents, Projects, and a VCProject with its Files.
	public class Items
	{
		public List<object> All = new List<object>();
		public Type ItemType;

		public int Count { get { return All.Count; } }
		public object Files { get { return Stand.For(typeof(IVCCollection), this); } }

		public object Item(int index)
		{
			return Stand.For(ItemType, All[index - 1]);
		}

		// Walks a copy, so that an item may close during the walk.
		public IEnumerator GetEnumerator()
		{
			return All.ConvertAll(item => Stand.For(ItemType, item)).GetEnumerator();
		}
	}

	// Stands for a Command and its CommandEvents.
	public class HostCommand
	{
		public string Name, Guid;
		public int ID;
		public event _dispCommandEvents_BeforeExecuteEventHandler BeforeExecute;

		// Raises BeforeExecute, as Visual Studio does before it runs a command.
		public void Execute()
		{
			bool cancel = false;
			BeforeExecute?.Invoke(Guid, ID, null, null, ref cancel);
		}
	}

	// Stands for a Document; its editor holds Text.
	public class OpenDocument
	{
		public Items Documents;
		public string FullName, Text;
		public bool Saved;

		public vsSaveStatus Save(string fileName)
		{
			File.WriteAllText(fileName, Text);
			Saved = true;
			return vsSaveStatus.vsSaveSucceeded;
		}

		// Closes the view; unsaved text is dropped.
		public void Close(vsSaveChanges save)
		{
			Documents.All.Remove(this);
		}
	}

	// Stands for a Project; Object is a VCProject for a C++ project.
	public class HostProject
	{
		public object Object;
	}

	// Stands for a VCFile.
	public class ProjectFile
	{
		public string Name, ItemName, FullPath;
	}
}
