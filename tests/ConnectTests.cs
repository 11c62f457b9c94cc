using System;
using System.IO;
using System.Text;
using EnvDTE;
using Extensibility;
using VSAutoVer.Stubs;
using Xunit;

namespace VSAutoVer.Tests
{
	// Each test loads the real Connect into the stand-in, with a C++ project of app.rc and main.cpp.
	public class ConnectTests
	{
		/// <summary>
		/// The digit 7 appears only in the version fields, so Replace("7", "8") raises all four at
		/// once while Comments stays at 1, 2.
		/// </summary>
		private const string Rc = "FILEVERSION 1,0,0,7\nPRODUCTVERSION 1,0,0,7\n VALUE \"FileVersion\", \"1, 0, 0, 7\"\n VALUE \"ProductVersion\", \"1, 0, 0, 7\"\n VALUE \"Comments\", \"1, 2\"\n";
		private string rc = "app.rc", cpp = "main.cpp";
		private Dte dte = new Dte();
		private Connect connect = new Connect();
		private Array custom;

		public ConnectTests()
		{
			File.WriteAllText(rc, Rc);
			File.WriteAllText(cpp, Rc);
			dte.OpenCppProject(rc, cpp);
			connect.OnConnection(Stand.For(typeof(_DTE), dte), ext_ConnectMode.ext_cm_Startup, null, ref custom);
		}

		private void Build(string expected)
		{
			dte.ExecuteCommand("Build.BuildSolution");
			Assert.Equal(expected, File.ReadAllText(rc));
		}

		[Fact]
		public void BuildAndRebuildRaiseEachVersion()
		{
			Build(Rc.Replace("7", "8"));
			// This code page 1252 character must survive the rebuild, which raises 8 to 9.
			File.AppendAllText(rc, "©\n", Encoding.GetEncoding(1252));
			dte.ExecuteCommand("Build.RebuildSolution");
			Assert.Equal(Rc.Replace("7", "9") + "©\n", File.ReadAllText(rc, Encoding.GetEncoding(1252)));
			Assert.Equal(Rc, File.ReadAllText(cpp));
		}

		[Fact]
		public void NoRaiseAfterDisconnection()
		{
			connect.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref custom);
			Build(Rc);
		}

		[Fact]
		public void OpenRcViewsAreSavedThenClosed()
		{
			// The open view holds version 3, so an expected 4 shows that the view's text is saved
			// and raised instead of the file's 7.
			dte.Documents.All.Add(new OpenDocument { Documents = dte.Documents, FullName = rc, Text = Rc.Replace("7", "3") });
			dte.Documents.All.Add(new OpenDocument { Documents = dte.Documents, FullName = cpp });
			Build(Rc.Replace("7", "4"));
			Assert.Equal(cpp, ((OpenDocument)Assert.Single(dte.Documents.All)).FullName);
		}

		[Fact]
		public void RcUnderSourceControlIsRaisedOnlyWhenCheckedOut()
		{
			// A checked-in .rc file is left unchanged.
			dte.Scc["app.rc"] = false;
			Build(Rc);
			dte.Scc["app.rc"] = true;
			Build(Rc.Replace("7", "8"));
		}

		[Fact]
		public void OtherCommandsClosedSolutionsAndOtherProjectsAreSkipped()
		{
			bool cancel = false;
			// ID 15 is neither build command, so this call changes nothing.
			connect.OnBeforeExecute("", 15, null, null, ref cancel);
			dte.IsOpen = false;
			Build(Rc);
			dte.IsOpen = true;
			// A leading project with no Object must not keep the C++ project after it from being
			// raised.
			dte.Projects.All.Insert(0, new HostProject());
			Build(Rc.Replace("7", "8"));
		}

		[Fact]
		public void RcWithANonNumericFieldIsLeftAlone()
		{
			// One non-numeric field leaves the whole file unchanged, its valid version lines
			// included.
			File.WriteAllText(rc, Rc + "FILEVERSION 1,x\n");
			Build(Rc + "FILEVERSION 1,x\n");
		}
	}
}
