using System;
using System.Runtime.InteropServices;
using EnvDTE;
using Extensibility;
using System.IO;
using System.Text;
using Microsoft.VisualStudio.VCProjectEngine;

namespace VSAutoVer
{
	[ProgId("VSAutoVer.Connect")]
	[Guid("5409FDEA-058F-4B0F-A8C7-607B23B34B35")]
	public partial class Connect : IDTExtensibility2
	{
		private CommandEvents commandEventsBuild;
		private CommandEvents commandEventsRebuild;
		private Command cmdBuildSolution;
		private Command cmdRebuildSolution;
		private _DTE applicationObject;
		private AddIn addInInstance;

		/// <summary>Implements the constructor for the Add-in object. Place your initialization code within this method.</summary>
		public Connect()
		{
		}

		private string IncrementVer( string line )
		{
			int lastComma = line.LastIndexOf(",");
			// Spaces after the last comma stay in place, so that only the number changes.
			while( char.IsWhiteSpace(line[lastComma+1]) )
				lastComma++;
			int lastQuote = line.LastIndexOf("\"");
			int end = line.Length;
			if( lastQuote != -1 )
				end = lastQuote;

			// The last field runs from the last comma to the closing quote, or to the line end
			// when there is no quote; e.g. FILEVERSION 1,0,0,7 becomes 1,0,0,8 and VALUE
			// "FileVersion", "1, 0, 0, 7" becomes "1, 0, 0, 8". A non-numeric field throws here.
			int version = int.Parse( line.Substring(lastComma+1,end-(lastComma+1)) );
			version++;

			line = line.Remove(lastComma+1,end-(lastComma+1));
			line = line.Insert(lastComma+1,version.ToString());          

			return line;
		}

		/// <summary>
		/// Runs before the edits so unsaved editor changes reach disk first and an open view cannot
		/// later overwrite the raised versions.
		/// </summary>
		private void CloseRCViews()
		{
			foreach( Document document in applicationObject.Documents )
			{
				string docName = document.FullName.ToUpper();
				if( docName.EndsWith(".RC") )
				{
					if( ! document.Saved )
						document.Save(document.FullName);
					document.Close(vsSaveChanges.vsSaveChangesNo);
				}
			}
		}

		private void UpdateResourceVer( VCProject vcproj )
		{
			SourceControl sc = applicationObject.SourceControl;
			IVCCollection items = vcproj.Files as IVCCollection;
			// The project file collection is indexed from 1.
			for(int i=1; i <= items.Count; i++ )
			{			
				VCFile file = items.Item(i) as VCFile;
				string fileName = file.Name.ToUpper();
				if( ! fileName.EndsWith(".RC") )
					continue;
				// A file under source control is changed only when it is checked out, since it is
				// likely read-only otherwise.
				if( sc.IsItemUnderSCC(file.ItemName) && ! sc.IsItemCheckedOut(file.ItemName) )
					continue;

				StreamReader sr = null;
				try
				{
					sr = new StreamReader(file.FullPath, Encoding.GetEncoding("latin1"));
					// Files longer than this many lines throw when the array fills; the catch
					// below then skips the file without writing it.
					string[] lines = new string[100000];
					int count = 0;
					string line;
					while( (line=sr.ReadLine()) != null )
					{
						// The checks are not exclusive, so a line matching more than one pattern
						// is raised more than once.
						if( line.IndexOf("PRODUCTVERSION") != -1 )
							line = IncrementVer(line);
						if( line.IndexOf("FILEVERSION") != -1 )
							line = IncrementVer(line);
						if( line.IndexOf("VALUE \"ProductVersion\"") != -1 )
							line = IncrementVer(line);
						if( line.IndexOf("VALUE \"FileVersion\"") != -1 )
							line = IncrementVer(line);

						lines[count] = line;
						count++;
					}
					Encoding encoding = sr.CurrentEncoding;
					sr.Close();
					// The writer opens only after the reader is closed, because both use the same
					// path.
					StreamWriter sw = new StreamWriter(file.FullPath, false, encoding);
					for(int j=0; j < count; j++ )
						sw.WriteLine(lines[j]);
					sw.Close();
				}
				catch( Exception )
				{
					sr?.Close();
				}
			}
		}

		public void OnBeforeExecute(string Guid, int ID, object CustomIn, object CustomOut, ref bool CancelDefault)
		{
			// Only solution Build and Rebuild trigger the version raise; every other command
			// passes through untouched.
			if( cmdBuildSolution.ID != ID && cmdRebuildSolution.ID != ID )
				return;

			CancelDefault = false;
			try
			{
				if( applicationObject.Solution.IsOpen )
				{
					CloseRCViews();
					for(int i = 1; i <= applicationObject.Solution.Projects.Count; i++ )
					{
						// Projects that are not C++ projects yield null here and are skipped.
						VCProject vcproj = applicationObject.Solution.Projects.Item(i).Object as VCProject;
						if( vcproj == null )
							continue;
						UpdateResourceVer( vcproj );
					}
				}
			}
			catch( Exception )
			{
			}
		}

		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>		
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref Array custom)
		{
		}

		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref Array custom)
		{
		}

		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref Array custom)
		{
		}
	}
}
