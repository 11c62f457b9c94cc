using System;
using EnvDTE;
using Extensibility;

namespace VSAutoVer
{
	public partial class Connect
	{
		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			applicationObject = (_DTE)application;
			addInInstance = (AddIn)addInInst;
			cmdBuildSolution = applicationObject.Commands.Item("Build.BuildSolution", -1);
			cmdRebuildSolution = applicationObject.Commands.Item("Build.RebuildSolution", -1);
			commandEventsBuild = applicationObject.Events.get_CommandEvents(cmdBuildSolution.Guid, cmdBuildSolution.ID);
			commandEventsRebuild = applicationObject.Events.get_CommandEvents(cmdRebuildSolution.Guid, cmdRebuildSolution.ID);
			commandEventsBuild.BeforeExecute += OnBeforeExecute;
			commandEventsRebuild.BeforeExecute += OnBeforeExecute;
		}

		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
			commandEventsBuild.BeforeExecute -= OnBeforeExecute;
			commandEventsRebuild.BeforeExecute -= OnBeforeExecute;
		}
	}
}
