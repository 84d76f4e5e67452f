using System;
using System.Diagnostics;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
namespace WindowsService1
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public class Service1 : global::System.ServiceProcess.ServiceBase
    {
        private System.ComponentModel.IContainer components;
        private System.Timers.Timer ServiceTimer;
        private Process MyProcess;
        [global::System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.MTAThread()]
        public static void Main(string[] args)
        {
            global::System.ServiceProcess.ServiceBase[] ServicesToRun;
            if (args.Length > 0)
            {
                MySvc.IntegratedServiceInstaller serviceInstaller = new MySvc.IntegratedServiceInstaller();
                bool ShowMsgBox;
                if (args[0].IndexOf("m") >= 0)
                {
                    ShowMsgBox = true;
                }
                else
                {
                    ShowMsgBox = false;
                }
                if (args[0].IndexOf("i") >= 0)
                {
                    if (ShowMsgBox)
                    {
                        Interaction.MsgBox("Installing...", global::Microsoft.VisualBasic.MsgBoxStyle.OkOnly, null);
                    }
                    try
                    {
                        serviceInstaller.Install("CSTS.net", "DaldaRex.net", "Controls all background functions of the Selnevel Smart Tools.", System.ServiceProcess.ServiceAccount.LocalSystem, System.ServiceProcess.ServiceStartMode.Automatic);
                        System.Diagnostics.EventLog.WriteEntry("DaldaRex.net", "DaldaRex was installed successfully.");
                    }
                    catch (Exception ex)
                    {
                        ProjectData.SetProjectError(ex);
                        if (ShowMsgBox)
                        {
                            Interaction.MsgBox("Error installing service.", global::Microsoft.VisualBasic.MsgBoxStyle.OkOnly, null);
                        }
                        else
                        {
                            System.Diagnostics.EventLog.WriteEntry("DaldaRex.net", "Error installing DaldaRex.");
                        }
                        ProjectData.ClearProjectError();
                    }
                }
                if (args[0].IndexOf("u") >= 0)
                {
                    if (ShowMsgBox)
                    {
                        Interaction.MsgBox("Uninstalling...", global::Microsoft.VisualBasic.MsgBoxStyle.OkOnly, null);
                    }
                    try
                    {
                        serviceInstaller.Uninstall("CSTS.net");
                        System.Diagnostics.EventLog.WriteEntry("DaldaRex.net", "DaldaRex was uninstalled successfully.");
                    }
                    catch (Exception ex)
                    {
                        ProjectData.SetProjectError(ex);
                        if (ShowMsgBox)
                        {
                            Interaction.MsgBox("Error uninstalling service.", global::Microsoft.VisualBasic.MsgBoxStyle.OkOnly, null);
                        }
                        else
                        {
                            System.Diagnostics.EventLog.WriteEntry("DaldaRex.net", "Error uninstalling DaldaRex.");
                        }
                        ProjectData.ClearProjectError();
                    }
                }
            }
            else
            {
                ServicesToRun = new global::System.ServiceProcess.ServiceBase[] { new Service1() };
                global::System.ServiceProcess.ServiceBase.Run(ServicesToRun);
            }
        }
        [global::System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
        protected override void OnStart(string[] args)
        {
            EventLog.WriteEntry("DaldaRex was started.", System.Diagnostics.EventLogEntryType.Information);
            ServiceTimer = new System.Timers.Timer();
            ServiceTimer.Interval = 3000;
            ServiceTimer.Enabled = true;
            ServiceTimer.Elapsed += OnTimerEvent;
        }
        protected override void OnStop()
        {
            ServiceTimer.Enabled = false;
            ServiceTimer = null;
            try
            {
                stopProcesses();
                EventLog.WriteEntry("DaldaRex was stopped.", System.Diagnostics.EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                EventLog.WriteEntry("Service Error: " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                ProjectData.ClearProjectError();
            }
        }
        protected override void OnPause()
        {
            ServiceTimer.Enabled = false;
            EventLog.WriteEntry("SelnevelSmartToolsSerive was paused.", System.Diagnostics.EventLogEntryType.Information);
        }
        protected override void OnContinue()
        {
            ServiceTimer.Enabled = true;
            EventLog.WriteEntry("DaldaRex was continued.", System.Diagnostics.EventLogEntryType.Information);
        }
        protected void OnTimerEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                checkProcesses();
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                EventLog.WriteEntry("Service Error: " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                ProjectData.ClearProjectError();
            }
        }
        public Service1()
        {
            InitializeComponent();
            CanPauseAndContinue = true;
            ServiceName = "DaldaRex.net";
            AutoLog = false;
        }
        private void checkProcesses()
        {
            bool Changed = default;
            long CurrentStatus;
            System.Xml.XmlDocument xpdXmlDoc;
            string ExePath = "";
            CurrentStatus = 0;
            long NewCurrentStatus = 0;
            xpdXmlDoc = new System.Xml.XmlDocument();
            Process theProcess;
            string CusProcName, FilePath;
            long PID = default;
            Process oProcess;
            System.Xml.XmlNodeList oSubNodeList;
            long TargetStatus = default;
            string LifeTime = "0";
            FilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            FilePath = FilePath + "\\DaldaRex\\CSTS.xml";
            xpdXmlDoc.Load(FilePath);
            string Text;
            int i;
            Process[] runningProcesses;
            int j;
            Process[] expiredProcesses;
            int subIndex;
            Process[] subProcesses;
            foreach (System.Xml.XmlNode xNode in xpdXmlDoc.DocumentElement)
            {
                CusProcName = xNode.Attributes["name"].Value;
                foreach (System.Xml.XmlNode myNode in xNode.ChildNodes)
                {
                    Text = myNode.Name;
                    if (Operators.CompareString(Text, "exepath", false) == 0)
                    {
                        ExePath = myNode.InnerXml;
                    }
                    else if (Operators.CompareString(Text, "targetstatus", false) == 0)
                    {
                        TargetStatus = Conversions.ToLong(myNode.InnerXml);
                    }
                    else if (Operators.CompareString(Text, "pid", false) == 0)
                    {
                        PID = Conversions.ToLong(myNode.InnerXml);
                    }
                    else if (Operators.CompareString(Text, "timeout", false) == 0)
                    {
                        LifeTime = myNode.InnerXml;
                    }
                    else if (Operators.CompareString(Text, "currentstatus", false) == 0)
                    {
                        CurrentStatus = Conversions.ToLong(myNode.InnerXml);
                    }
                }
                runningProcesses = Process.GetProcessesByName(CusProcName);
                NewCurrentStatus = runningProcesses.Length;
                for (i = 0; i < runningProcesses.Length; i++)
                {
                    runningProcesses[i].Dispose();
                }
                if (TargetStatus == 1)
                {
                    if (NewCurrentStatus > 1)
                    {
                        runningProcesses = Process.GetProcessesByName(CusProcName);
                        for (i = 0; i < runningProcesses.Length; i++)
                        {
                            theProcess = runningProcesses[i];
                            if (theProcess.Id != PID)
                            {
                                theProcess.Kill();
                            }
                            theProcess.Dispose();
                            Changed = true;
                        }
                    }
                    if (NewCurrentStatus == 0)
                    {
                        theProcess = Process.Start(ExePath);
                        PID = theProcess.Id;
                        theProcess.Dispose();
                        Changed = true;
                    }
                }
                else
                {
                    if (NewCurrentStatus > 0 && System.DateTime.Compare(StringToDateTime(LifeTime), DateAndTime.Now) < 0)
                    {
                        expiredProcesses = Process.GetProcessesByName(CusProcName);
                        for (j = 0; j < expiredProcesses.Length; j++)
                        {
                            theProcess = expiredProcesses[j];
                            theProcess.Kill();
                            theProcess.Refresh();
                            theProcess.Dispose();
                            LifeTime = "0";
                            PID = -1;
                            Changed = true;
                        }
                        if (Changed)
                        {
                            oSubNodeList = xNode.SelectNodes("subprocess");
                            foreach (System.Xml.XmlNode xNode1 in oSubNodeList)
                            {
                                subProcesses = Process.GetProcessesByName(xNode1.InnerXml);
                                for (subIndex = 0; subIndex < subProcesses.Length; subIndex++)
                                {
                                    oProcess = subProcesses[subIndex];
                                    oProcess.Kill();
                                    oProcess.Dispose();
                                }
                            }
                        }
                    }
                }
                if (CurrentStatus != NewCurrentStatus)
                {
                    Changed = true;
                }
                if (Changed)
                {
                    foreach (System.Xml.XmlNode myNode in xNode.ChildNodes)
                    {
                        string Text1 = myNode.Name;
                        if (Operators.CompareString(Text1, "currentstatus", false) == 0)
                        {
                            myNode.InnerXml = Conversions.ToString(NewCurrentStatus);
                        }
                        else if (Operators.CompareString(Text1, "pid", false) == 0)
                        {
                            myNode.InnerXml = Conversions.ToString(PID);
                        }
                        else if (Operators.CompareString(Text1, "timeout", false) == 0)
                        {
                            myNode.InnerXml = LifeTime;
                        }
                    }
                }
            }
            if (Changed)
            {
                xpdXmlDoc.Save(FilePath);
            }
        }
        private void stopProcesses()
        {
            long CurrentStatus;
            System.Xml.XmlDocument xpdXmlDoc;
            CurrentStatus = 0;
            xpdXmlDoc = new System.Xml.XmlDocument();
            Process theProcess;
            string FilePath, ProcName;
            string NewLifeTime = "0";
            FilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\DaldaRex\\CSTS.xml";
            xpdXmlDoc.Load(FilePath);
            int k;
            Process[] processes;
            string Text;
            int i;
            Process[] subProcesses;
            foreach (System.Xml.XmlNode xNode in xpdXmlDoc.DocumentElement)
            {
                ProcName = xNode.Attributes["name"].Value;
                processes = Process.GetProcessesByName(ProcName);
                for (k = 0; k < processes.Length; k++)
                {
                    theProcess = processes[k];
                    theProcess.Kill();
                }
                foreach (System.Xml.XmlNode myNode in xNode.ChildNodes)
                {
                    Text = myNode.Name;
                    if (Operators.CompareString(Text, "subprocess", false) == 0)
                    {
                        subProcesses = Process.GetProcessesByName(myNode.InnerXml);
                        for (i = 0; i < subProcesses.Length; i++)
                        {
                            theProcess = subProcesses[i];
                            theProcess.Kill();
                        }
                    }
                }
                System.Threading.Thread.Sleep(1000);
                CurrentStatus = Process.GetProcessesByName(ProcName).Length;
                foreach (System.Xml.XmlNode myNode1 in xNode.ChildNodes)
                {
                    string Text1 = myNode1.Name;
                    if (Operators.CompareString(Text1, "currentstatus", false) == 0)
                    {
                        myNode1.InnerXml = Conversions.ToString(CurrentStatus);
                    }
                    else if (Operators.CompareString(Text1, "pid", false) == 0)
                    {
                        myNode1.InnerXml = Conversions.ToString(-1);
                    }
                    else if (Operators.CompareString(Text1, "timeout", false) == 0)
                    {
                        myNode1.InnerXml = NewLifeTime;
                    }
                }
            }
            xpdXmlDoc.Save(FilePath);
        }
        private DateTime StringToDateTime(string YYYYMMDDHHMMSS)
        {
            DateTime TempDateTime = default;
            try
            {
                TempDateTime = TempDateTime.AddYears(checked((int)(Conversions.ToLong(Strings.Mid(YYYYMMDDHHMMSS, 1, 4)) - TempDateTime.Year)));
                TempDateTime = TempDateTime.AddMonths(checked((int)(Conversions.ToLong(Strings.Mid(YYYYMMDDHHMMSS, 5, 2)) - TempDateTime.Month)));
                TempDateTime = TempDateTime.AddDays(checked(Conversions.ToLong(Strings.Mid(YYYYMMDDHHMMSS, 7, 2)) - TempDateTime.Day));
                TempDateTime = TempDateTime.AddHours(Conversions.ToLong(Strings.Mid(YYYYMMDDHHMMSS, 9, 2)));
                TempDateTime = TempDateTime.AddMinutes(Conversions.ToLong(Strings.Mid(YYYYMMDDHHMMSS, 11, 2)));
                TempDateTime = TempDateTime.AddSeconds(Conversions.ToLong(Strings.Mid(YYYYMMDDHHMMSS, 13, 2)));
                return TempDateTime;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
                return default;
            }
        }
    }
}
