// Stand-in for SLCL's Communicator, which talks to the LED controllers on the network. The
// controllers are devices and can't be had here: the ones that a discovery finds are read from
// the file named by the environment variable SLCL_CONTROLLERS, one cloth on one controller a line:
//   IP<TAB>ClothId<TAB>PanelWidth<TAB>PanelHeight<TAB>MatrixWidth[<TAB>plugged segments, e.g. 1,2,4]
// Without the variable or the file, no controller answers. All the work happens in Update(), on
// the caller's thread, timed by UnityEngine.Time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public static partial class SLCL
{
    public sealed class Communicator : IDisposable
    {
        public enum Actions { DiscoveryControllers, UpdateInformationsForAllControllers }

        public enum NotificationTypes { Information, Warning }

        public delegate void EndOfActionHandler(Actions terminatedAction, params object[] arguments);

        public sealed class NotificationEventArgs : EventArgs
        {
            internal NotificationEventArgs(double globalTime, NotificationTypes type, string message) { GlobalTime = globalTime; NotificationType = type; Message = message; }

            /// <summary>Seconds since the communicator started.</summary>
            public double GlobalTime { get; private set; }
            public NotificationTypes NotificationType { get; private set; }
            public string Message { get; private set; }
        }

        private sealed class ControllerLine
        {
            public string Ip;
            public ushort ClothId, Width, Height, MatrixWidth;
            public List<int> Plugged;
        }

        private readonly float m_StartTime = UnityEngine.Time.time;
        private List<LedCloth> m_Clothes = new List<LedCloth>();
        private List<ControllerLine> m_Found = new List<ControllerLine>();
        private Actions? m_Action;
        private EndOfActionHandler m_Callback;
        private float m_ActionEnd;
        private bool m_Disposed;

        public event EventHandler<NotificationEventArgs> OnNotification;

        public float DiscoveryTimeout { private get; set; }
        public float GetInformationsTimeoutPerController { private get; set; }
        public float RefreshColorMappingTimeout { private get; set; }
        /// <summary>Set to send the clothes' current colours on the next Update.</summary>
        public bool RefreshColorMapping { private get; set; }

        public bool IsDiscovering { get { return m_Action == Actions.DiscoveryControllers; } }
        public bool IsReadingLedClothes { get { return m_Action == Actions.UpdateInformationsForAllControllers; } }
        public bool IsWaitingRescan { get; private set; }
        public int ControllesCount { get; private set; }
        public int ClothesCount { get { return m_Clothes.Count; } }
        public IEnumerable<LedCloth> AllClothes { get { return m_Clothes; } }

        /// <summary>Returns false while another action runs; the callback is called from Update when it ends.</summary>
        public bool Execute(Actions action, EndOfActionHandler callback)
        {
            if (m_Disposed || m_Action != null) return false;
            IsWaitingRescan = false;
            m_Action = action;
            m_Callback = callback;
            m_ActionEnd = UnityEngine.Time.time + (action == Actions.DiscoveryControllers ? DiscoveryTimeout : GetInformationsTimeoutPerController * ControllesCount);
            Notify(NotificationTypes.Information, string.Format("{0} started", action));
            return true;
        }

        public void Update()
        {
            if (m_Disposed) return;
            if (m_Action != null && UnityEngine.Time.time >= m_ActionEnd)
            {
                Actions action = m_Action.Value;
                if (action == Actions.DiscoveryControllers)
                {
                    m_Found = ReadControllers();
                    ControllesCount = m_Found.Select(line => line.Ip).Distinct().Count();
                    IsWaitingRescan = ControllesCount == 0;
                }
                else
                {
                    m_Clothes = m_Found.Select(line => new LedCloth(line.Ip, line.ClothId, line.Width, line.Height, line.MatrixWidth, line.Plugged)).ToList();
                    IsWaitingRescan = m_Clothes.Count == 0;
                }
                m_Action = null;
                Notify(IsWaitingRescan ? NotificationTypes.Warning : NotificationTypes.Information,
                    string.Format("{0} ended : {1} controller(s), {2} panel(s)", action, ControllesCount, ClothesCount));
                m_Callback(action);
            }
            if (RefreshColorMapping)
            {
                RefreshColorMapping = false;
                Notify(NotificationTypes.Information, string.Format("Colours sent to {0} panel(s), {1} LED(s)", ClothesCount, m_Clothes.Sum(cloth => cloth.Leds.Count())));
            }
        }

        public void AddSimulatedLedCloth(string ip, ushort clothId, ushort panelWidth, ushort panelHeight, ushort matrixWidth)
        {
            m_Clothes.Add(new LedCloth(ip, clothId, panelWidth, panelHeight, matrixWidth, null));
        }

        /// <summary>Counts the controllers of the simulated clothes added so far.</summary>
        public void FinalizeSimulatedLedClothes()
        {
            ControllesCount = m_Clothes.Select(cloth => cloth.All.First().SegmentKey.Ip).Distinct().Count();
        }

        public void Dispose()
        {
            m_Disposed = true;
            m_Action = null;
        }

        private void Notify(NotificationTypes type, string message)
        {
            if (OnNotification != null) OnNotification(this, new NotificationEventArgs(UnityEngine.Time.time - m_StartTime, type, message));
        }

        private static List<ControllerLine> ReadControllers()
        {
            string filename = Environment.GetEnvironmentVariable("SLCL_CONTROLLERS");
            List<ControllerLine> lines = new List<ControllerLine>();
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) return lines;
            foreach (string text in File.ReadAllLines(filename))
            {
                string[] fields = text.Split('\t').Select(field => field.Trim()).ToArray();
                ControllerLine line = new ControllerLine { Ip = fields[0] };
                if (fields.Length < 5 || !ushort.TryParse(fields[1], out line.ClothId) || !ushort.TryParse(fields[2], out line.Width)
                    || !ushort.TryParse(fields[3], out line.Height) || !ushort.TryParse(fields[4], out line.MatrixWidth)) continue;
                if (fields.Length > 5 && fields[5].Length > 0) line.Plugged = fields[5].Split(',').Select(int.Parse).ToList();
                lines.Add(line);
            }
            return lines;
        }
    }
}
