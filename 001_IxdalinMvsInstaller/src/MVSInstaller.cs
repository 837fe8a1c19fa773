/*
 * Registers this program's Windows performance counter categories and one event log source through
 * the .NET installer framework. The constructor builds one child installer per category plus one
 * EventLogInstaller. It sets each child's name, help text, category type and counter definitions,
 * then adds them all to Installers. Installing this class runs each child in that list order.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;

namespace Ixdalin.Mvs.Installer
{
    /// <summary>
    /// RunInstaller(true) lets InstallUtil and setup custom actions discover and run this
    /// installer.
    /// </summary>
    [RunInstaller(true)]
    public class MVSInstaller : System.Configuration.Install.Installer
    {
        public MVSInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Categories whose CategoryType is not set here, MJPEG Interface and Continues Interface,
        /// keep the installer's default type. Counter names within a category are what the code
        /// writing the counters must match.
        /// </summary>
        private void InitializeComponent()
        {
            this.performanceCounterInstallerCameraInterface = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerMJPEGInterface = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerStreamSession = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerH264Interface = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerVPXInterface = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerVSDKSources = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerMJPEGTrans = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerMJPEGTransSession = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerH264TransSession = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerVPXTransSession = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerNullTransSession = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerH264Trans = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerVPXTrans = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerNullTrans = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerContinuesInterface = new System.Diagnostics.PerformanceCounterInstaller();
            this.eventLogInstallerDiagnostics = new System.Diagnostics.EventLogInstaller();
            this.performanceCounterInstallerWCF = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerMobileCameraStreams = new System.Diagnostics.PerformanceCounterInstaller();
            this.performanceCounterInstallerMobileCamera = new System.Diagnostics.PerformanceCounterInstaller();
            // 
            // performanceCounterInstallerCameraInterface
            // 
            this.performanceCounterInstallerCameraInterface.CategoryHelp = "MVS Camera Input";
            this.performanceCounterInstallerCameraInterface.CategoryName = "MVS Camera Input";
            this.performanceCounterInstallerCameraInterface.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.MultiInstance;
            this.performanceCounterInstallerCameraInterface.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Bits/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Metadata/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("VideoSize", "Size of video frames", System.Diagnostics.PerformanceCounterType.NumberOfItems64)});
            // 
            // performanceCounterInstallerMJPEGInterface
            // 
            this.performanceCounterInstallerMJPEGInterface.CategoryHelp = "MVS MJPEG Interface";
            this.performanceCounterInstallerMJPEGInterface.CategoryName = "MVS MJPEG Interface";
            this.performanceCounterInstallerMJPEGInterface.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Frames/s", "Send frames per second", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Bits/s", "Send bits per second", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64)});
            // 
            // performanceCounterInstallerStreamSession
            // 
            this.performanceCounterInstallerStreamSession.CategoryHelp = "MVS Streaming Sessions";
            this.performanceCounterInstallerStreamSession.CategoryName = "MVS Streaming Sessions";
            this.performanceCounterInstallerStreamSession.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.SingleInstance;
            this.performanceCounterInstallerStreamSession.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Instances", "Number of active sessions", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Requests/s", "Requests per seconds", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond32)});
            // 
            // performanceCounterInstallerH264Interface
            // 
            this.performanceCounterInstallerH264Interface.CategoryHelp = "MVS Native H264 Interface";
            this.performanceCounterInstallerH264Interface.CategoryName = "MVS Native H264 Interface";
            this.performanceCounterInstallerH264Interface.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.MultiInstance;
            this.performanceCounterInstallerH264Interface.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Bits/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64)});
            // 
            // performanceCounterInstallerVPXInterface
            // 
            this.performanceCounterInstallerVPXInterface.CategoryHelp = "MVS Native VPX Interface";
            this.performanceCounterInstallerVPXInterface.CategoryName = "MVS Native VPX Interface";
            this.performanceCounterInstallerVPXInterface.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.MultiInstance;
            this.performanceCounterInstallerVPXInterface.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Bits/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64)});
            // 
            // performanceCounterInstallerVSDKSources
            // 
            this.performanceCounterInstallerVSDKSources.CategoryHelp = "MVS VSDK Sources";
            this.performanceCounterInstallerVSDKSources.CategoryName = "MVS VSDK Sources";
            this.performanceCounterInstallerVSDKSources.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.SingleInstance;
            this.performanceCounterInstallerVSDKSources.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Instances", "Number of active VSDK sources", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Streams", "Active streams", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Received Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Send Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64)});
            // 
            // performanceCounterInstallerMJPEGTrans
            // 
            this.performanceCounterInstallerMJPEGTrans.CategoryHelp = "MVS MJPEG Transcoder";
            this.performanceCounterInstallerMJPEGTrans.CategoryName = "MVS MJPEG Transcoder";
            this.performanceCounterInstallerMJPEGTrans.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.MultiInstance;
            this.performanceCounterInstallerMJPEGTrans.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Received Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Send Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Skipped Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Compression", "JPEG compression in percent", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Size Input", "Size in Pixel (width*height)", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Size Output", "Size in Pixel (width*height)", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Delay", "Delay reported by client", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Requests/s", "Client requests", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64)});
            // 
            // performanceCounterInstallerMJPEGTransSession
            // 
            this.performanceCounterInstallerMJPEGTransSession.CategoryHelp = "MVS MJPEG Transcoder Sessions";
            this.performanceCounterInstallerMJPEGTransSession.CategoryName = "MVS MJPEG Transcoder Sessions";
            this.performanceCounterInstallerMJPEGTransSession.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.SingleInstance;
            this.performanceCounterInstallerMJPEGTransSession.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Instances", "", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Streams", "Number of active MJPEG transcodings", System.Diagnostics.PerformanceCounterType.NumberOfItems32)});
            // 
            // performanceCounterInstallerH264TransSession
            // 
            this.performanceCounterInstallerH264TransSession.CategoryHelp = "MVS H264 Transcoder Sessions";
            this.performanceCounterInstallerH264TransSession.CategoryName = "MVS H264 Transcoder Sessions";
            this.performanceCounterInstallerH264TransSession.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.SingleInstance;
            this.performanceCounterInstallerH264TransSession.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Instances", "", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Streams", "Number of active MJPEG transcodings", System.Diagnostics.PerformanceCounterType.NumberOfItems32)});
            // 
            // performanceCounterInstallerVPXTransSession
            // 
            this.performanceCounterInstallerVPXTransSession.CategoryHelp = "MVS VPX Transcoder Sessions";
            this.performanceCounterInstallerVPXTransSession.CategoryName = "MVS VPX Transcoder Sessions";
            this.performanceCounterInstallerVPXTransSession.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.SingleInstance;
            this.performanceCounterInstallerVPXTransSession.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Instances", "", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Streams", "Number of active MJPEG transcodings", System.Diagnostics.PerformanceCounterType.NumberOfItems32)});
            // 
            // performanceCounterInstallerNullTransSession
            // 
            this.performanceCounterInstallerNullTransSession.CategoryHelp = "MVS Null Transcoder Sessions";
            this.performanceCounterInstallerNullTransSession.CategoryName = "MVS Null Transcoder Sessions";
            this.performanceCounterInstallerNullTransSession.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.SingleInstance;
            this.performanceCounterInstallerNullTransSession.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Instances", "", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Streams", "Number of active Null transcodings", System.Diagnostics.PerformanceCounterType.NumberOfItems32)});
            // 
            // performanceCounterInstallerH264Trans
            // 
            this.performanceCounterInstallerH264Trans.CategoryHelp = "MVS H264 Transcoder";
            this.performanceCounterInstallerH264Trans.CategoryName = "MVS H264 Transcoder";
            this.performanceCounterInstallerH264Trans.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.MultiInstance;
            this.performanceCounterInstallerH264Trans.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Received Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Send Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Skipped Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Compression", "H264 maximum compression in kBit/s", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Size Input", "Size in Pixel (width*height)", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Size Output", "Size in Pixel (width*height)", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Delay", "Delay reported by client", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Requests/s", "Client requests", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64)});
            // 
            // performanceCounterInstallerVPXTrans
            // 
            this.performanceCounterInstallerVPXTrans.CategoryHelp = "MVS VPX Transcoder";
            this.performanceCounterInstallerVPXTrans.CategoryName = "MVS VPX Transcoder";
            this.performanceCounterInstallerVPXTrans.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.MultiInstance;
            this.performanceCounterInstallerVPXTrans.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Received Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Send Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Skipped Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Compression", "VPX maximum compression in kBit/s", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Size Input", "Size in Pixel (width*height)", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Size Output", "Size in Pixel (width*height)", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Delay", "Delay reported by client", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Requests/s", "Client requests", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64)});
            // 
            // performanceCounterInstallerNullTrans
            // 
            this.performanceCounterInstallerNullTrans.CategoryHelp = "MVS Null Transcoder";
            this.performanceCounterInstallerNullTrans.CategoryName = "MVS Null Transcoder";
            this.performanceCounterInstallerNullTrans.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.MultiInstance;
            this.performanceCounterInstallerNullTrans.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Received Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Send Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Skipped Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Size Input", "Size in Pixel (width*height)", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Size Output", "Size in Pixel (width*height)", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Delay", "Delay reported by client", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Requests/s", "Client requests", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64)});
            // 
            // performanceCounterInstallerContinuesInterface
            // 
            this.performanceCounterInstallerContinuesInterface.CategoryHelp = "MVS Continues Interface";
            this.performanceCounterInstallerContinuesInterface.CategoryName = "MVS Continues Interface";
            this.performanceCounterInstallerContinuesInterface.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Frames/s", "Send frames per second", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Bits/s", "Send bits per second", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64)});
            // 
            // eventLogInstallerDiagnostics
            // 
            this.eventLogInstallerDiagnostics.CategoryResourceFile = null;
            this.eventLogInstallerDiagnostics.Log = "Ixdalin.ExtDiagnostics";
            this.eventLogInstallerDiagnostics.MessageResourceFile = null;
            this.eventLogInstallerDiagnostics.ParameterResourceFile = null;
            this.eventLogInstallerDiagnostics.Source = "Ixdalin.ExtDiagnostics";
            // 
            // performanceCounterInstallerWCF
            // 
            this.performanceCounterInstallerWCF.CategoryHelp = "WCF Objectpooling";
            this.performanceCounterInstallerWCF.CategoryName = "WCF Objectpooling";
            this.performanceCounterInstallerWCF.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.MultiInstance;
            this.performanceCounterInstallerWCF.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Active", "Number of activated objects", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Activityduration (ms)", "Duration of Activity", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Size", "Current poolsize", System.Diagnostics.PerformanceCounterType.NumberOfItems32)});
            // 
            // performanceCounterInstallerMobileCameraStreams
            // 
            this.performanceCounterInstallerMobileCameraStreams.CategoryHelp = "MVS Mobile Camera Streams";
            this.performanceCounterInstallerMobileCameraStreams.CategoryName = "MVS Mobile Camera Streams";
            this.performanceCounterInstallerMobileCameraStreams.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.MultiInstance;
            this.performanceCounterInstallerMobileCameraStreams.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Bits/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64)});
            // 
            // performanceCounterInstallerMobileCamera
            // 
            this.performanceCounterInstallerMobileCamera.CategoryHelp = "MVS Mobile Camera";
            this.performanceCounterInstallerMobileCamera.CategoryName = "MVS Mobile Camera";
            this.performanceCounterInstallerMobileCamera.CategoryType = System.Diagnostics.PerformanceCounterCategoryType.SingleInstance;
            this.performanceCounterInstallerMobileCamera.Counters.AddRange(new System.Diagnostics.CounterCreationData[] {
            new System.Diagnostics.CounterCreationData("Active Live", "", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Active Recordings", "", System.Diagnostics.PerformanceCounterType.NumberOfItems32),
            new System.Diagnostics.CounterCreationData("Frames/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64),
            new System.Diagnostics.CounterCreationData("Bits/s", "", System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond64)});
            // 
            // MVSInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.performanceCounterInstallerCameraInterface,
            this.performanceCounterInstallerMJPEGInterface,
            this.performanceCounterInstallerStreamSession,
            this.performanceCounterInstallerH264Interface,
            this.performanceCounterInstallerVPXInterface,
            this.performanceCounterInstallerVSDKSources,
            this.performanceCounterInstallerMJPEGTrans,
            this.performanceCounterInstallerMJPEGTransSession,
            this.performanceCounterInstallerH264TransSession,
            this.performanceCounterInstallerVPXTransSession,
            this.performanceCounterInstallerNullTransSession,
            this.performanceCounterInstallerH264Trans,
            this.performanceCounterInstallerVPXTrans,
            this.performanceCounterInstallerNullTrans,
            this.performanceCounterInstallerContinuesInterface,
            this.eventLogInstallerDiagnostics,
            this.performanceCounterInstallerWCF,
            this.performanceCounterInstallerMobileCameraStreams,
            this.performanceCounterInstallerMobileCamera});
        }

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #endregion

        /// <summary>
        /// These fields hold the child installers between their configuration and their addition to
        /// Installers.
        /// </summary>
        private PerformanceCounterInstaller performanceCounterInstallerCameraInterface;
        private PerformanceCounterInstaller performanceCounterInstallerMJPEGInterface;
        private PerformanceCounterInstaller performanceCounterInstallerStreamSession;
        private PerformanceCounterInstaller performanceCounterInstallerH264Interface;
        private PerformanceCounterInstaller performanceCounterInstallerVPXInterface;
        private PerformanceCounterInstaller performanceCounterInstallerVSDKSources;
        private PerformanceCounterInstaller performanceCounterInstallerMJPEGTrans;
        private PerformanceCounterInstaller performanceCounterInstallerMJPEGTransSession;
        private PerformanceCounterInstaller performanceCounterInstallerH264TransSession;
        private PerformanceCounterInstaller performanceCounterInstallerVPXTransSession;
        private PerformanceCounterInstaller performanceCounterInstallerNullTransSession;
        private PerformanceCounterInstaller performanceCounterInstallerH264Trans;
        private PerformanceCounterInstaller performanceCounterInstallerVPXTrans;
        private PerformanceCounterInstaller performanceCounterInstallerNullTrans;
        private PerformanceCounterInstaller performanceCounterInstallerContinuesInterface;
        private EventLogInstaller eventLogInstallerDiagnostics;
        private PerformanceCounterInstaller performanceCounterInstallerWCF;
        private PerformanceCounterInstaller performanceCounterInstallerMobileCameraStreams;
        private PerformanceCounterInstaller performanceCounterInstallerMobileCamera;
    }
}
