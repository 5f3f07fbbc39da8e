/*
 * Draws an immediate-mode colour picker with four parts. A 256×256 square shows saturation from
 * left to right and brightness from top to bottom for the current hue; beside it are a hue column
 * and swatches of the chosen hue and colour with its RGB text. A shared 1536-entry hue table,
 * built once, feeds both the column texture and hue lookups, and m_Colors mirrors the square's
 * texels so a click maps straight to a colour. Setting CurrentColor or CurrentHue goes through HSV
 * to a hue index and square position, and every colour change raises OnColorChanged. Execute must
 * run in each OnGUI pass to take mouse input and draw.
 */
using System;
using UnityEngine;

public class GUI_ColorPicker
{
	/// <summary>
	/// Carries the new colour both as the Color32 and as the float Color converted from it.
	/// </summary>
	public class OnColorChangedEventArgs : EventArgs
	{
		#region Instance variables
		
		private Color32 m_Color32;
		
		private Color m_Color;
		
		#endregion
		
		#region Constructors
		
		public OnColorChangedEventArgs(Color32 Color32)
		{
			m_Color32 = Color32;
			m_Color = Color32;
		}
		
		#endregion
		
		#region Properties
		
		public Color32 Color32 {
			get { return m_Color32; }
		}
		
		public Color Color {
			get { return m_Color; }
		}
		
		#endregion
	}
	
	#region Instance variables
	
	/// <summary>
	/// Shared by all instances and built by the first constructor that finds it null.
	/// </summary>
	private static Texture2D s_HueSelectionTexture = null;
	/// <summary>
	/// From index 1535 down to 0 it runs red→yellow→green→cyan→blue→magenta→red in 256 steps each,
	/// with a repeated colour at each join.
	/// </summary>
	private static Color32[] s_HueColors;
	
	/// <summary>
	/// Handle returned by GUI_Global.AddArea, kept while the picker is visible.
	/// </summary>
	private long m_AreaId;
	private bool m_Visible;
	
	private Texture2D m_ColorSelectionTexture;
	private Texture2D m_SelectedHueTexture;
	private Texture2D m_SelectedColorTexture;
	
	/// <summary>
	/// m_Colors[x, y]: x is saturation (0 grey, 255 pure hue) and y is darkness (0 full brightness,
	/// 255 black), the same layout as the square on screen.
	/// </summary>
	private Color32[,] m_Colors;
	private int m_CurrentColorIndexX;
	private int m_CurrentColorIndexY;
	private Color32 m_CurrentHue;
	private Color32 m_CurrentColor;
	
	private Vector2 m_Position;
	
	private Rect m_Rect;
	private Rect m_ColorPickerRect;
	private Rect m_HuePickerRect;
	private Rect m_SelectedHueRect;
	private Rect m_SelectedColorRect;
	
	private string m_ColorPickerTooltip;
	private string m_HuePickerTooltip;
	private string m_SelectedHueTooltip;
	private string m_SelectedColorTooltip;
	private GUIContent m_ColorPickerContent;
	private GUIContent m_HuePickerContent;
	private GUIContent m_SelectedHueContent;
	private GUIContent m_SelectedColorContent;
	
	private Rect m_HuePickerTextureRect;
	private Rect m_ColorPickerTextureRect;
	private Rect m_SelectedHueTextureRect;
	private Rect m_SelectedColorTextureRect;
	
	private GUIStyle m_CenteredLabelStyle;
	private string m_SelectedColorText = string.Empty;
	private Color m_SelectedColorTextCurrentColor = Color.white;
	#endregion
	
	#region Events
	
	public event EventHandler<OnColorChangedEventArgs> OnColorChanged;
	
	#endregion
	
	#region Constructors
	
	public GUI_ColorPicker()
	{
		if(s_HueSelectionTexture == null)
		{
			// Four texels per hue row: 1536 rows × 4 = 6144 texels for a 4×1536 texture.
			Color32[] Pixels = new Color32[6144];
			s_HueColors = new Color32[1536];
			int l = 0;
			int i = s_HueColors.Length;
			//Primary
			int r = 255;
			int g = 0;
			int b = 0;
			while(g < 256)
			{
				// The table fills from its end while Pixels fills from its start, so texel row k,
				// counted from the bottom, holds s_HueColors[1535 - k]. The column's top therefore
				// shows index 0, matching the click mapping in Execute where GUI y grows downward.
				s_HueColors[--i] = new Color32((byte) r, (byte) g, (byte) b, 255);
				for(int ii = 0; ii < 4; ++ii) Pixels[l++] = s_HueColors[i];
				
				++g;
			}
			// Each loop overshoots by one; stepping back leaves the channel at 255 or 0 for the
			// next segment, whose first entry repeats this one's last colour.
			--g;
			
			while(r >= 0)
			{
				s_HueColors[--i] = new Color32((byte) r, (byte) g, (byte) b, 255);
				for(int ii = 0; ii < 4; ++ii) Pixels[l++] = s_HueColors[i];
				
				--r;
			}
			++r;
			
			while(b < 256)
			{
				s_HueColors[--i] = new Color32((byte) r, (byte) g, (byte) b, 255);
				for(int ii = 0; ii < 4; ++ii) Pixels[l++] = s_HueColors[i];
				
				++b;
			}
			--b;
			
			while(g >= 0)
			{
				s_HueColors[--i] = new Color32((byte) r, (byte) g, (byte) b, 255);
				for(int ii = 0; ii < 4; ++ii) Pixels[l++] = s_HueColors[i];
				
				--g;
			}
			++g;
			
			while(r < 256)
			{
				s_HueColors[--i] = new Color32((byte) r, (byte) g, (byte) b, 255);
				for(int ii = 0; ii < 4; ++ii) Pixels[l++] = s_HueColors[i];
				
				++r;
			}
			--r;
			
			while(b >= 0)
			{
				s_HueColors[--i] = new Color32((byte) r, (byte) g, (byte) b, 255);
				for(int ii = 0; ii < 4; ++ii) Pixels[l++] = s_HueColors[i];
				
				--b;
			}
			
			// Create texture
			s_HueSelectionTexture = new Texture2D(4, 1536);
			s_HueSelectionTexture.SetPixels32(Pixels);
			s_HueSelectionTexture.Apply();
		}
		
		m_Visible = false;
		m_ColorSelectionTexture = new Texture2D(256, 256);
		m_SelectedHueTexture = new Texture2D(4, 4);
		m_SelectedColorTexture = new Texture2D(4, 4);
		m_ColorPickerTooltip = string.Empty;
		m_HuePickerTooltip = string.Empty;
		m_SelectedHueTooltip = string.Empty;
		m_SelectedColorTooltip = string.Empty;
		m_ColorPickerContent = null;
		m_HuePickerContent = null;
		m_SelectedHueContent = null;
		m_SelectedColorContent = null;
		
		// The first fill exists to allocate m_Colors from the default black hue, because
		// ChangeCurrentHue reads it. The second fill uses hue index 0 (red), and (255, 0) selects
		// the top-right texel, pure red.
		FillColorSelectionTexture();
		ChangeCurrentHue(0);
		FillColorSelectionTexture();
		ChangeCurrentColor(255, 0);
		
		Position = Vector2.zero;
	}
	
	#endregion
	
	#region Properties
	
	public bool Visible {
		get { return m_Visible; }
		set {
			// Only real changes add or remove the area, so setting the same value twice does not
			// register it twice.
			if(m_Visible != value)
			{
				m_Visible = value;
				if(m_Visible)
					m_AreaId = GUI_Global.AddArea(m_Rect);
				else
					GUI_Global.RemoveArea(m_AreaId);
			}
		}
	}
	
	public string ColorPickerTooltip {
		get { return m_ColorPickerTooltip; }
		set {
			// Null becomes empty, and the cached GUIContent is dropped so Execute rebuilds it with
			// the new text.
			m_ColorPickerTooltip = value != null ? value.Trim() : string.Empty;
			m_ColorPickerContent = null;
		}
	}
	
	public string HuePickerTooltip {
		get { return m_HuePickerTooltip; }
		set {
			m_HuePickerTooltip = value != null ? value.Trim() : string.Empty;
			m_HuePickerContent = null;
		}
	}
	
	public string SelectedHueTooltip {
		get { return m_SelectedHueTooltip; }
		set {
			m_SelectedHueTooltip = value != null ? value.Trim() : string.Empty;
			m_SelectedHueContent = null;
		}
	}
	
	public string SelectedColorTooltip {
		get { return m_SelectedColorTooltip; }
		set {
			m_SelectedColorTooltip = value != null ? value.Trim() : string.Empty;
			m_SelectedColorContent = null;
		}
	}
	
	public Color32 CurrentHue {
		get { return m_CurrentHue; }
		set {
			// The hue is snapped to a table entry through HSV, while the current square position
			// is kept and re-read under the new hue.
			m_CurrentHue = value;
			ComputeHue();
		}
	}
	
	public Color32 CurrentColor {
		get { return m_CurrentColor; }
		set {
			// The colour is snapped to the texel of m_Colors at its saturation and brightness
			// position under the table hue, so reading it back can give a slightly different
			// value.
			m_CurrentColor = value;
			ComputeHueAndColorIndexes();
		}
	}
	
	public Vector2 Position {
		get { return m_Position; }
		set {
			m_Position = value;
			ComputeRectangles();
		}
	}
	
	public Rect Rect {
		get { return m_Rect; }
	}
	
	#endregion
	
	#region Methods
	
	~GUI_ColorPicker()
	{
		GUI_Global.RemoveArea(m_AreaId);
	}
	
	/// <summary>
	/// Recomputes the indexes from the hue as a colour; saves them first, because that replaces
	/// them.
	/// </summary>
	private void ComputeHue()
	{
		int IndexX = m_CurrentColorIndexX, IndexY = m_CurrentColorIndexY;
		m_CurrentColor = m_CurrentHue;
		ComputeHueAndColorIndexes();
		ChangeCurrentColor(IndexX, IndexY);
	}
	
	/// <summary>
	/// Maps any colour to its pure hue from the table; greys have hue 0 and return red from index
	/// 1535. For example, (0, 1, 0) has hue 1/3, index floor(2/3 × 1535) = 1023, which is pure
	/// green.
	/// </summary>
	public Color GetHueFor(Color Color)
	{
		float Hue, Saturation, Brightness;
		ComputeHueAndColorIndexes(Color, out Hue, out Saturation, out Brightness);
		int i = Mathf.Clamp(Mathf.FloorToInt((1.0f - Hue) * (s_HueColors.Length - 1)), 0, s_HueColors.Length - 1);
		return s_HueColors[i];
	}
	private void ComputeHueAndColorIndexes()
	{
		float Hue, Saturation, Brightness;
		ComputeHueAndColorIndexes(m_CurrentColor, out Hue, out Saturation, out Brightness);
		// Hue runs against the table order: hue 0 maps to index 1535, and larger hues map to
		// smaller indexes.
		ChangeCurrentHue(Mathf.Clamp(Mathf.FloorToInt((1.0f - Hue) * (s_HueColors.Length - 1)), 0, s_HueColors.Length - 1));
		FillColorSelectionTexture();
		// Saturation gives the column and brightness gives the row counted from the top, both
		// scaled to 0..255.
		ChangeCurrentColor(Mathf.Clamp(Mathf.FloorToInt(Saturation * 255.0f), 0, 255), Mathf.Clamp(Mathf.FloorToInt((1.0f - Brightness) * 255.0f), 0, 255));
	}
	
	/// <summary>
	/// RGB to HSV, with hue as a fraction of the colour wheel in [0, 1), saturation 1 - min/max and
	/// brightness max. For example, (1, 0.5, 0) has red as max, so hue = 0.5 / 6 ≈ 0.083,
	/// saturation 1 and brightness 1.
	/// </summary>
	private void ComputeHueAndColorIndexes(Color Color, out float Hue, out float Saturation, out float Brightness)
	{
		float Min = Mathf.Min(Color.r, Color.g, Color.b);
		float Max = Mathf.Max(Color.r, Color.g, Color.b);
		
		// Hue.
		if(Max == Min)
		{
			Hue = 0.0f;
		}
		else if (Color.r == Max)
		{
			Hue = ((Color.g - Color.b) / (Max - Min)) / 6.0f;
		}
		else if (Color.g == Max)
		{
			Hue = (1.0f/3.0f) + ((Color.b - Color.r) / (Max - Min)) / 6.0f;
		}
		else
		{
			Hue = (2.0f/3.0f) + ((Color.r - Color.g) / (Max - Min)) / 6.0f;
		}
		while(Hue < 0.0f) Hue += 1.0f;
		while(Hue >= 1.0f) Hue -= 1.0f;
		
		// Saturation.
		if(Max == 0.0f)
			Saturation = 0.0f;
		else
			Saturation = 1.0f - (Min / Max);
		
		// Brightness.
		Brightness = Max;
	}
	
	private void ChangeCurrentHue(int Index)
	{
		m_CurrentHue = s_HueColors[Index];
		for(int x = 0; x < 4; ++x)
		for(int y = 0; y < 4; ++y)
		{
			m_SelectedHueTexture.SetPixel(x, y, m_CurrentHue);
		}
		m_SelectedHueTexture.Apply();
		
		// Re-reads the colour at the same square position from m_Colors, which still holds the
		// previous hue's grid until the caller refills it.
		ChangeCurrentColor();
	}
	
	private void ChangeCurrentColor(int IndexX, int IndexY)
	{
		m_CurrentColorIndexX = IndexX;
		m_CurrentColorIndexY = IndexY;
		ChangeCurrentColor();
	}
	
	private void ChangeCurrentColor()
	{
		m_CurrentColor = m_Colors[m_CurrentColorIndexX, m_CurrentColorIndexY];
		for(int x = 0; x < 4; ++x)
		for(int y = 0; y < 4; ++y)
		{
			m_SelectedColorTexture.SetPixel(x, y, m_CurrentColor);
		}
		m_SelectedColorTexture.Apply();
		
		m_SelectedColorText = string.Format("Selected color : ({0}, {1}, {2})", m_CurrentColor.r, m_CurrentColor.g, m_CurrentColor.b);
		m_SelectedColorTextCurrentColor = m_CurrentColor;
		// The swatch text is white on colours whose grayscale is below 0.5 and black otherwise.
		m_SelectedColorTextCurrentColor = m_SelectedColorTextCurrentColor.grayscale < 0.5f ? Color.white : Color.black;
		if(OnColorChanged != null) OnColorChanged(this, new OnColorChangedEventArgs(m_CurrentColor));
	}
	
	private void FillColorSelectionTexture()
	{
		Color32[] Pixels = new Color32[65536];
		if(m_Colors == null)
			m_Colors = new Color32[256, 256];
		
		int j = 0;
		for(int y = 255; y >= 0; --y)
		{
			// fy scales the hue toward black by row. need is the largest scaled channel, and the
			// steps lift each channel up to it, giving a grey of that brightness at fx = 1.
			float fy = (float) y / 255;
			float r = Mathf.Clamp(m_CurrentHue.r * fy, 0.0f, 255.0f);
			float g = Mathf.Clamp(m_CurrentHue.g * fy, 0.0f, 255.0f);
			float b = Mathf.Clamp(m_CurrentHue.b * fy, 0.0f, 255.0f);
			float need = Mathf.Max(r, g, b);
			float rstep = need - r;
			float gstep = need - g;
			float bstep = need - b;
			
			// j counts rows from the top and is written to texture row 255 - j, because texture
			// rows start at the bottom.
			int l = (255 - j) * 256;
			int i = 0;
			for(int x = 255; x >= 0; --x)
			{
				float fx = (float) x / 255;
				// x counts down while i counts up, so column i = 0 is the grey (fx = 1) and i =
				// 255 is the scaled pure hue.
				int rr = Mathf.Clamp(Mathf.FloorToInt(r + (fx * rstep)), 0, 255);
				int gg = Mathf.Clamp(Mathf.FloorToInt(g + (fx * gstep)), 0, 255);
				int bb = Mathf.Clamp(Mathf.FloorToInt(b + (fx * bstep)), 0, 255);
				
				Color32 FinalColor = new Color32((byte) rr, (byte) gg, (byte) bb, 255);
				m_Colors[i, j] = FinalColor;
				Pixels[l++] = FinalColor;
				
				++i;
			}
			
			++j;
		}
		
		// Set texture
		m_ColorSelectionTexture.SetPixels32(Pixels);
		m_ColorSelectionTexture.Apply();
	}

	private void ComputeRectangles()
	{
		float Margin = 4.0f;
		// The height of one label line, measured on sample text, sets the height of both swatches.
		Vector2 LineSize = GUI.skin.label.CalcSize(new GUIContent("bdfghijklpqtyzW|/\\+-*²X"));
		
		// Colors
		m_ColorPickerRect = new Rect(m_Position.x + Margin, m_Position.y + Margin, 256 + 8, 256 + 8);
		m_ColorPickerTextureRect = new Rect(m_ColorPickerRect.x + 4, m_ColorPickerRect.y + 4, m_ColorPickerRect.width - 8, m_ColorPickerRect.height - 8);
		
		// Hues
		m_HuePickerRect = new Rect(m_ColorPickerRect.x + m_ColorPickerRect.width + Margin * 2.0f, m_ColorPickerRect.y, 8 * 6, 256 + 8);
		m_HuePickerTextureRect = new Rect(m_HuePickerRect.x + 4, m_HuePickerRect.y + 4, m_HuePickerRect.width - 8, m_HuePickerRect.height - 8);
		
		// Current hue
		m_SelectedHueRect = new Rect(m_HuePickerRect.x, m_HuePickerRect.y + m_HuePickerRect.height + Margin * 2.0f, m_HuePickerRect.width, LineSize.y + 8);
		m_SelectedHueTextureRect = new Rect(m_SelectedHueRect.x + 4, m_SelectedHueRect.y + 4, m_SelectedHueRect.width - 8, m_SelectedHueRect.height - 8);
		
		// Current color
		m_SelectedColorRect = new Rect(m_ColorPickerRect.x, m_ColorPickerRect.y + m_ColorPickerRect.height + Margin * 2.0f, m_ColorPickerRect.width, m_SelectedHueRect.height);
		m_SelectedColorTextureRect = new Rect(m_SelectedColorRect.x + 4, m_SelectedColorRect.y + 4, m_SelectedColorRect.width - 8, m_SelectedColorRect.height - 8);
		
		// Global
		m_Rect = new Rect(m_Position.x, m_Position.y, m_SelectedHueRect.x + m_SelectedHueRect.width + Margin - m_Position.x, m_SelectedHueRect.y + m_SelectedHueRect.height + Margin - m_Position.y);
		
		// Re-registers the area so the registered rectangle follows moves while visible.
		GUI_Global.RemoveArea(m_AreaId);
		if(m_Visible)
			m_AreaId = GUI_Global.AddArea(m_Rect);
	}
	
	public void Execute()
	{
		if(m_CenteredLabelStyle == null)
			m_CenteredLabelStyle = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter };
		
		if(!m_Visible) return;
		
		// Events
		if(Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseDrag)
		{
			if(m_HuePickerTextureRect.Contains(Event.current.mousePosition))
			{
				// The column's top maps to index 0 and its bottom to 1535, matching how the
				// texture was filled.
				int Index = Mathf.Clamp(Mathf.RoundToInt(s_HueColors.Length * (Event.current.mousePosition.y - m_HuePickerTextureRect.y) / m_HuePickerTextureRect.height), 0, s_HueColors.Length - 1);
				// ChangeCurrentHue reads the old grid; after the refill, the colour at the same
				// square position is read again, so OnColorChanged is raised twice.
				ChangeCurrentHue(Index);
				FillColorSelectionTexture();
				ChangeCurrentColor();
			}
			else if(m_ColorPickerTextureRect.Contains(Event.current.mousePosition))
			{
				// The left edge gives saturation 0 and the right edge 255; the top gives row 0,
				// full brightness.
				int IndexX = Mathf.Clamp(Mathf.RoundToInt(255.0f * (Event.current.mousePosition.x - m_ColorPickerTextureRect.x) / m_ColorPickerTextureRect.width), 0, 255);
				int IndexY = Mathf.Clamp(Mathf.RoundToInt(255.0f * (Event.current.mousePosition.y - m_ColorPickerTextureRect.y) / m_ColorPickerTextureRect.height), 0, 255);
				ChangeCurrentColor(IndexX, IndexY);
				FillColorSelectionTexture();
			}
		}
		
		// Content initializations
		if(m_ColorPickerContent == null	) m_ColorPickerContent		= new GUIContent(string.Empty, m_ColorPickerTooltip);
		if(m_HuePickerContent == null	) m_HuePickerContent		= new GUIContent(string.Empty, m_HuePickerTooltip);
		if(m_SelectedHueContent == null	) m_SelectedHueContent		= new GUIContent(string.Empty, m_SelectedHueTooltip);
		if(m_SelectedColorContent == null) m_SelectedColorContent	= new GUIContent(string.Empty, m_SelectedColorTooltip);
		
		// Background
		GUI.Box(m_Rect, string.Empty);
		
		// Color square
		GUI.Box(m_ColorPickerRect, m_ColorPickerContent);
		GUI.DrawTexture(m_ColorPickerTextureRect, m_ColorSelectionTexture, ScaleMode.StretchToFill);
		
		// Hue column
		GUI.Box(m_HuePickerRect, m_HuePickerContent);
		GUI.DrawTexture(m_HuePickerTextureRect, s_HueSelectionTexture, ScaleMode.StretchToFill);
		
		// Current hue
		GUI.Box(m_SelectedHueRect, m_SelectedHueContent);
		GUI.DrawTexture(m_SelectedHueTextureRect, m_SelectedHueTexture, ScaleMode.StretchToFill);
		
		// Current color
		GUI.Box(m_SelectedColorRect, m_SelectedColorContent);
		GUI.DrawTexture(m_SelectedColorTextureRect, m_SelectedColorTexture, ScaleMode.StretchToFill);
		// GUI.color tints the label and is restored afterwards, so later controls are not tinted.
		Color PreviousColor = GUI.color;
		GUI.color = m_SelectedColorTextCurrentColor;
		GUI.Label(m_SelectedColorTextureRect, m_SelectedColorText, m_CenteredLabelStyle);
		GUI.color = PreviousColor;
	}
	
	#endregion
}
