using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;


/// <summary>
/// une classe singleton inclus dans Assembly-CSharp.dll et sert de Canal d'accès et de nettoyage au .dll SegmentLedClothLib et Unity
/// voir le script DLLUsageExample montrant un exemple d'utilisation
/// </summary>
public class SLCLU : MonoBehaviour
{
	#region "General"
	/// <summary>
	/// L'instance Singleton de l'application SegmentLedClothLib
	/// </summary>
	private static SLCL.Communicator s_Communicator = null;

	/// <summary>
	/// Retourne l'instance Singleton de l'application SegmentLedClothLib
	/// </summary>
	public static SLCL.Communicator Communicator{ get { return s_Communicator; } }

	/// <summary>
	/// le singleton du gameObject
	/// </summary>
	private static Transform s_Transform = null;

	/// <summary>
	/// l'instance singleton du script
	/// </summary>
	private static SLCLU s_Instance = null;

	/// <summary>
	/// Cette variable est positionnée quand un nouveau discovery des contrôleurs doit être lancé
	/// </summary>
	private bool m_TryAnotherDiscovery = false;

	/// <summary>
	/// Set to true if the quitting popup is accepted
	/// </summary>
	private bool m_CanQuit = false;
	#endregion
	#region "Accesseurs"
	/// <summary>
	/// le DataPath de l'application
	/// </summary>
	private static string s_DataPath = null;

	/// <summary>
	/// le singleton du script
	/// </summary>
	public static SLCLU Instance{ get { return s_Instance; } }

	/// <summary>
	/// le DataPath de l'application
	/// </summary>
	public static string DataPath{ get { return s_DataPath; } }
	#endregion

	/// <summary>
	/// Destroy the game object
	/// </summary>
	public static void DestroyGameObject()
	{
		try
		{
			// Any exception from Destroy is ignored so callers during shutdown are not
			// interrupted.
			if (s_Transform != null) GameObject.Destroy(s_Transform.gameObject);
			return;
		}
		catch
		{
		}
	}

	/// <summary>
	/// In order to call again the discowery thread (if disconnected unly)
	/// </summary>
	public static void TryAnotherDiscovery()
	{
		// Does nothing before Awake or after OnDestroy, when no instance exists.
		if (s_Instance != null) s_Instance.m_TryAnotherDiscovery = true;
	}

	#region "Discovery Timeout"
	/// <summary>
	/// le temps maximal que doit attendre la librairie (en seconde) pour récupérer l'adresse ip de chaque incrustation
	/// </summary>
	public float DiscoveryTimeout = 5f;

	/// <summary>
	/// le temps maximal que doit attendre la librairie (en seconde) pour récupérer les informations complémentaires de chaque contrôleur
	/// </summary>
	public float GetInformationsTimeoutPerController = 2f;

	/// <summary>
	/// le temps maximal que doit attendre la librairie (en seconde) pour récupérer une nouvelle couleur à afficher
	/// </summary>
	public float RefreshColorMappingTimeout = 0.1f;
	#endregion
	#region "Exceptions mapping"
	/// <summary>
	/// Describes an OnClothesAvailability argument passed to all OnClothesAvailability event handler
	/// </summary>
	public class OnClothesAvailabilityEventArgs : EventArgs
	{
		private int m_ClothesCount;
		/// <summary>
		/// Create the OnClothesAvailability argument
		/// </summary>
		/// <param name="ClothesCount">Count of clothes found</param>
		public OnClothesAvailabilityEventArgs(int ClothesCount)
		{
			m_ClothesCount = ClothesCount;
		}

		/// <summary>
		/// Count of clothes found
		/// </summary>
		public int ClothesCount { get { return m_ClothesCount; } }
	}

	/// <summary>
	/// Event occuring when end of scanning, you should subscribe this event to know when to use the next method of your animation
	/// </summary>
	public static event EventHandler<OnClothesAvailabilityEventArgs> OnClothesAvailability;

	/// <summary>
	/// Effectue un mapping particulier
	/// </summary>
	private class LedClothMappingExceptionsByMask
	{
		private string m_ControllerIpAddress;
		private byte m_SegmentNumber;
		private byte m_SegmentsCount;
		private ushort m_SerialNumber;

		private float[,] m_Grayscales;

		/// <summary>
		/// Create a mapping particular 
		/// </summary>
		/// <param name="ControllerIpAddress"></param>
		/// <param name="SerialNumber"></param>
		/// <param name="SegmentNumber"></param>
		/// <param name="SegmentsCount"></param>
		/// <param name="Grayscales"></param>
		public LedClothMappingExceptionsByMask(string ControllerIpAddress, ushort SerialNumber, byte SegmentNumber, byte SegmentsCount, float[,] Grayscales)
		{
			m_ControllerIpAddress = ControllerIpAddress;
			m_SerialNumber = SerialNumber;
			m_SegmentNumber = SegmentNumber;
			m_SegmentsCount = SegmentsCount;

			m_Grayscales = Grayscales;
		}

		/// <summary>
		/// Apply a particular mapping only when it is specific for a particular cloth
		/// </summary>
		/// <param name="e">LED definition description</param>
		public bool Apply(SLCL.LedClothMappingExceptionsEventArgs e)
		{
			// Null for all IPs addresses
			if (m_ControllerIpAddress != null)
			{
				// A mask bound to a specific IP never matches an event without an address.
				if (e.ControllerIpAddress == null || !m_ControllerIpAddress.Equals(e.ControllerIpAddress)) return false;
			}

			// 65535 (ushort.MaxValue) for all serial numbers
			if (m_SerialNumber < ushort.MaxValue && m_SerialNumber != e.SerialNumber) return false;

			// 255 for all segments numbers ( 1..Count )
			if (m_SegmentNumber < byte.MaxValue && m_SegmentNumber != e.SegmentNumber) return false;

			// 255 for all segments count
			if (m_SegmentsCount < byte.MaxValue && m_SegmentsCount != e.SegmentsCount) return false;

			// Grayscales are between 0.0 and 1.0
			float TxCount = m_Grayscales.GetLength(0);
			float TyCount = m_Grayscales.GetLength(1);

			// Register the LEDs out of the points where not hilighted (Grayscale < half-grayscaled)
			SLCL.Led[] TabLeds = e.Leds.Values.ToArray();
			foreach (var Led in TabLeds)
			{
				// LED coordinates scaled by the mask size and clamped to the last index, so an RX
				// of 1.0 on a 64-wide mask rounds to 64 and is clamped to 63; values outside 0..1
				// land on the border pixel instead of throwing.
				int Tx = Mathf.Clamp(Mathf.RoundToInt(Led.RX * TxCount), 0, m_Grayscales.GetLength(0) - 1);
				int Ty = Mathf.Clamp(Mathf.RoundToInt(Led.RY * TyCount), 0, m_Grayscales.GetLength(1) - 1);

				// A LED is dropped when its mask pixel is darker than mid-gray, so black areas of
				// the mask switch LEDs off and white areas keep them.
				if (m_Grayscales[Tx, Ty] < 0.5f) e.Leds.Remove(Led.LogicalAddress);
			}

			// Returning true only signals that this mask matched; LED removal has already been
			// applied to the shared dictionary.
			return true;
		}
	}
	private List<LedClothMappingExceptionsByMask> m_LedClothMappingExceptionsByMask = null;

	/// <summary>
	/// Texture temporaire utilisée pour charger les masques
	/// </summary>
	private static Texture2D s_TempTexture = null;
	#endregion
	#region "SimulatedLedCloth"
	private List<object[]> m_SimulatedLedClothes = new List<object[]>();
	#endregion

	#region "MonoBehaviour"
	/// <summary>
	/// Cette méthode sauvegarde le transform puis grâce à la méthode DontDestroyOnLoad, permet d'affecter des attributs persitants sur ce script et son gameobject
	/// </summary>
	void Awake()
	{
		m_CanQuit = false;

		// A second instance is discarded so only one communicator exists; Destroy(this) removes
		// the component but leaves its GameObject.
		if (s_Communicator != null)
		{
			Destroy(this);
			return;
		}

		s_DataPath = Application.dataPath;

		// Tiny initial size only; LoadImage resizes the texture to each mask, and it must exist
		// before LoadConfig reads masks.
		s_TempTexture = new Texture2D(4, 4, TextureFormat.RGB24, false);

		// Load configuration
		LoadConfig();

		s_Instance = this;
		s_Transform = this.transform;

		// Ceci permet d'éviter que le script et son gameobject soit supprimer lors du changement de niveau, ainsi l'ordonanceur n'est pas supprimé
		DontDestroyOnLoad(s_Transform);

		// The communicator is created after the configuration is loaded, so the mask handler is
		// already registered before any discovery runs.
		s_Communicator = new SLCL.Communicator();

		// Applying modifications to internal library parameters even if LateUpdate has not been called yet
		LateUpdate();

		// Le discovery est lancé, les contrôleurs sont recherchés
		m_TryAnotherDiscovery = true;
	}

	/// <summary>
	/// Post-process a quit
	/// </summary>
	void OnApplicationQuit()
	{
		// The first quit is cancelled and the End scene loaded instead; the flag lets the next
		// quit request go through.
		if (!m_CanQuit)
		{
			m_CanQuit = true;

			Application.CancelQuit();
			Application.LoadLevel("End");
		}
	}

	/// <summary>
	/// Cette méthode est s'éxecute à la destruction de l'objet
	/// </summary>
	void OnDestroy()
	{
		m_CanQuit = true;

		// Only the instance that owns the singleton disposes the library, so a rejected duplicate
		// being destroyed leaves it running.
		if (this.transform == s_Transform && s_Communicator != null)
		{
			// Les transforms ne paraissent plus exploitable mais OnDestroy peut avoir une erreur lorsque le programme est fermé, donc on la retraite
			try
			{
				s_Communicator.Dispose();
			}
			catch
			{
			}
			// Cleared even when Dispose throws, so a later Awake can create a new communicator.
			s_Communicator = null;

			// destruction des singletons
			s_Transform = null;
			s_Instance = null;
		}
	}

	/// <summary>
	/// Temporary method for debugging with particular simulated clothes
	/// </summary>
	void Start()
	{
		// Debuging only with simulated clothes
		if (MainInterface.Instance != null && MainInterface.Instance.DebugWithOnlySimulatedClothes)
		{
			if (s_Communicator != null)
			{
				// Simulated clothes are added only while nothing real has been found; discovery is
				// stopped first so it does not run alongside them.
				if (s_Communicator.ControllesCount == 0 && s_Communicator.ClothesCount == 0)
				{
					m_TryAnotherDiscovery = false;
					ApplySimulatedLedClothes();

					// Raises the end-of-information step directly so subscribers receive the
					// clothes count as after a real scan.
					OnEndOfAction(SLCL.Communicator.Actions.UpdateInformationsForAllControllers);
				}
			}
		}
	}

	/// <summary>
	/// Cette méthode est la boucle principale du script, elle sert d'ordonanceur
	/// </summary>
	void Update()
	{
		if (s_Communicator != null)
		{
			// Si l'on doit effectuer le discovery d'un contrôleur 
			if (m_TryAnotherDiscovery) m_TryAnotherDiscovery = !s_Communicator.Execute(SLCL.Communicator.Actions.DiscoveryControllers, OnEndOfAction);

			// Mise à jour de la librairie
			s_Communicator.Update();
		}
	}

	/// <summary>
	/// Event handler for knowing when the discovery action is done
	/// </summary>
	/// <param name="TerminatedAction"></param>
	/// <param name="Arguments"></param>
	private void OnEndOfAction(SLCL.Communicator.Actions TerminatedAction, params object[] Arguments)
	{
		switch (TerminatedAction)
		{
			case SLCL.Communicator.Actions.DiscoveryControllers:
				// With no controller answering, no event is raised; a new discovery must be
				// requested via TryAnotherDiscovery.
				if (s_Communicator.ControllesCount >= 1)
				{
					// Récupération des informations complémentaires des contrôleurs si l'un d'eux a répondu
					s_Communicator.Execute(SLCL.Communicator.Actions.UpdateInformationsForAllControllers, OnEndOfAction);
				}
				break;
			case SLCL.Communicator.Actions.UpdateInformationsForAllControllers:
				if (OnClothesAvailability != null) OnClothesAvailability(this, new OnClothesAvailabilityEventArgs(s_Communicator.ClothesCount));
				break;
		}
	}

	/// <summary>
	/// Cette méthode est le traitement de fin d'affichage d'une image, elle est appellée après la méthode Update
	/// </summary>
	void LateUpdate()
	{
		if (s_Communicator != null)
		{
			// Mise à jour des informations de timeout de connexions
			s_Communicator.DiscoveryTimeout = DiscoveryTimeout;
			s_Communicator.GetInformationsTimeoutPerController = GetInformationsTimeoutPerController;
			s_Communicator.RefreshColorMappingTimeout = RefreshColorMappingTimeout;
		}
	}
	#endregion

	#region "Configuration"
	/// <summary>
	/// Load the configuration from configuration files
	/// </summary>
	private void LoadConfig()
	{
		// Search the config folder from the data path upwards
		string FullPath = s_DataPath;
		// Walks up one directory at a time from the data path until a config folder is found; at
		// the filesystem root GetDirectoryName returns null, which ends the loop and skips all
		// config loading.
		while (!string.IsNullOrEmpty(FullPath))
		{
			string TempPath = Path.Combine(FullPath, "config");
			if (Directory.Exists(TempPath))
			{
				FullPath = TempPath;
				break;
			}
			FullPath = Path.GetDirectoryName(FullPath);
		}

		if (string.IsNullOrEmpty(FullPath)) return;

		// Load led mapping exceptions
		LoadLedClothMappingExceptions(FullPath);

		// Simulate SLC controllers and LedClothes
		LoadSimulatedLedClothes(FullPath);
	}

	/// <summary>
	/// Load specific mappings for particular LedCloth
	/// </summary>
	/// <param name="Path"></param>
	private void LoadLedClothMappingExceptions(string Path)
	{
		if (m_LedClothMappingExceptionsByMask == null) m_LedClothMappingExceptionsByMask = new List<LedClothMappingExceptionsByMask>();
		else m_LedClothMappingExceptionsByMask.Clear();
		try
		{
			Path = System.IO.Path.Combine(Path, "LedClothMappingExceptions");
			string FullFilename = System.IO.Path.Combine(Path, "masking.txt");
			if (System.IO.File.Exists(FullFilename))
			{
				using (StreamReader TxtFile = new StreamReader(FullFilename, true))
				{
					string Line;
					while ((Line = TxtFile.ReadLine()) != null)
					{
						// LineField[0] => ControllerIpAddress
						// LineField[1] => SerialNumber
						// LineField[2] => SegmentNumber
						// LineField[3] => SegmentsCount
						// LineField[4] => Mask filename

						int TempValue;

						// Test if count of columns is at least 5
						string[] LineFields = Line.Split('\t').Select(Field => Field.Trim()).ToArray();
						if (LineFields.Length < 5) continue;

						// Reading ControllerIpAddress
						string TempControllerIpAddress = LineFields[0];
						if (TempControllerIpAddress == "*") TempControllerIpAddress = null;
						else if (TempControllerIpAddress.Split('.').Select(Field => int.TryParse(Field, out TempValue) ? TempValue : -1).Count(Value => Value >= 0) != 4) continue;

						// Reading SerialNumber
						ushort TempSerialNumber;
						// An asterisk is stored as the maximum value, which Apply treats as a
						// wildcard, so a real serial number of 65535 or segment value of 255
						// cannot be targeted individually.
						if (LineFields[1] == "*") TempSerialNumber = ushort.MaxValue;
						else if (!ushort.TryParse(LineFields[1], out TempSerialNumber)) continue;

						// Reading SegmentNumber
						byte TempSegmentNumber;
						if (LineFields[2] == "*") TempSegmentNumber = byte.MaxValue;
						else if (!byte.TryParse(LineFields[2], out TempSegmentNumber)) continue;

						// Reading SegmentsCount
						byte TempSegmentsCount;
						if (LineFields[3] == "*") TempSegmentsCount = byte.MaxValue;
						else if (!byte.TryParse(LineFields[3], out TempSegmentsCount)) continue;

						// Reading Mask filename
						string MaskFilename = System.IO.Path.Combine(Path, LineFields[4]);
						// A missing mask file skips its line only.
						byte[] ImageBytes = System.IO.File.Exists(MaskFilename) ? System.IO.File.ReadAllBytes(MaskFilename) : null;
						if (ImageBytes == null) continue;

						// Loading Mask file
						if (!s_TempTexture.LoadImage(ImageBytes)) continue;

						// Build the greyscale table from Mask
						int Tx = s_TempTexture.width;
						int Ty = s_TempTexture.height;
						float[,] Grayscales = new float[Tx, Ty];
						// Gray values are copied out because the shared temporary texture is
						// overwritten by the next line's mask.
						for (int x = 0; x < Tx; x++) for (int y = 0; y < Ty; y++) Grayscales[x, y] = s_TempTexture.GetPixel(x, y).grayscale;

						// Add our mask mapping
						m_LedClothMappingExceptionsByMask.Add(new LedClothMappingExceptionsByMask(TempControllerIpAddress, TempSerialNumber, TempSegmentNumber, TempSegmentsCount, Grayscales));
					}
				}
			}
		}
		catch
		{
		}

		// The handler is attached only when at least one mask loaded; it is added on each call, so
		// calling this method again would register a second handler over the same list.
		if (m_LedClothMappingExceptionsByMask.Count >= 1) SLCL.OnLedClothMappingExceptionsApplication += (object sender, SLCL.LedClothMappingExceptionsEventArgs e) =>
		{

			// Apply all masks ad exception on the table of leds which will be used
			foreach (var Mask in m_LedClothMappingExceptionsByMask) Mask.Apply(e);
		};
	}

	/// <summary>
	/// Load simulated controllers and LedClothes if found
	/// </summary>
	/// <param name="Path"></param>
	private void LoadSimulatedLedClothes(string Path)
	{
		m_SimulatedLedClothes.Clear();
		try
		{
			string FullFilename = System.IO.Path.Combine(Path, "SimulatedLedClothes.txt");
			if (System.IO.File.Exists(FullFilename))
			{
				using (StreamReader TxtFile = new StreamReader(FullFilename, true))
				{
					string Line;
					while ((Line = TxtFile.ReadLine()) != null)
					{
						// LineField[0] => IP Address
						// LineField[1] => ClothId
						// LineField[2] => Pannel width
						// LineField[3] => Pannel height
						// LineField[4] => Matrix width

						int TempValue;

						// Test if count of columns is at least 5
						string[] LineFields = Line.Split('\t').Select(Field => Field.Trim()).ToArray();
						if (LineFields.Length < 5) continue;

						// Reading IP Address
						string TempControllerIpAddress = LineFields[0];
						// Unlike masks, simulated clothes require an explicit four-part IP; no
						// wildcard is accepted.
						if (TempControllerIpAddress.Split('.').Select(Field => int.TryParse(Field, out TempValue) ? TempValue : -1).Count(Value => Value >= 0) != 4) continue;

						// Reading ClothId
						ushort TempClothId;
						if (!ushort.TryParse(LineFields[1], out TempClothId)) continue;

						// Reading Pannel width
						ushort TempPannelWidth;
						if (!ushort.TryParse(LineFields[2], out TempPannelWidth)) continue;

						// Reading Pannel height
						ushort TempPannelHeight;
						if (!ushort.TryParse(LineFields[3], out TempPannelHeight)) continue;

						// Reading Matrix width
						ushort TempMatrixWidth;
						if (!ushort.TryParse(LineFields[4], out TempMatrixWidth)) continue;

						// Order must match the casts in ApplySimulatedLedClothes: string, then
						// four ushorts.
						m_SimulatedLedClothes.Add(new object[] { TempControllerIpAddress, TempClothId, TempPannelWidth, TempPannelHeight, TempMatrixWidth });
					}
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Adding simulated clothes to communicator
	/// </summary>
	private void ApplySimulatedLedClothes()
	{
		foreach (object[] SimulatedLedCloth in m_SimulatedLedClothes)
		{
			s_Communicator.AddSimulatedLedCloth((string)SimulatedLedCloth[0], (ushort)SimulatedLedCloth[1], (ushort)SimulatedLedCloth[2],
				(ushort)SimulatedLedCloth[3], (ushort)SimulatedLedCloth[4]);
		}

		// Finalization is skipped when no cloth was added, e.g. when the file is absent.
		if (s_Communicator.ClothesCount > 0) s_Communicator.FinalizeSimulatedLedClothes();
	}
	#endregion
}
