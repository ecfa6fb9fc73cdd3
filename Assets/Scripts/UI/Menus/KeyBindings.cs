/*
 * Holds the game's keyboard bindings as public static fields that other code reads directly,
 * alongside const keys that cannot be rebound and const copies of each rebindable key's default.
 * Save writes every rebindable field to a binary file under Serializer.SavePath as a version
 * number followed by one int per binding. Load reads that file back and accepts older versions
 * that lack some bindings. SetDefault restores the defaults, saves them and raises
 * OnBindingsChanged, while ToString turns a key into the short label shown to the player. Load
 * itself does not raise OnBindingsChanged.
 */
using System;
using System.IO;
using UnityEngine;

public static class KeyBindings
{
    // Default bindings
    public static KeyCode PausePlay = KeyCode.Space;
    /// <summary>
    /// Top-row digit keys, not the keypad, select the play speeds, and Alpha3 is the default for
    /// the 4x speed, so the digit on the key does not match the multiplier.
    /// </summary>
    public static KeyCode PlayHalf = KeyCode.Alpha0;
    public static KeyCode Play1x = KeyCode.Alpha1;
    public static KeyCode Play2x = KeyCode.Alpha2;
    public static KeyCode Play4x = KeyCode.Alpha3;

    /// <summary>
    /// Q, W and E go with the road, rail and air route actions, and R, T and Y go with the matching
    /// depot actions below.
    /// </summary>
    public static KeyCode OpenInfoWindow = KeyCode.I;
    public static KeyCode Locate = KeyCode.L;
    public static KeyCode CreateRoadRoute = KeyCode.Q;
    public static KeyCode CreateRailRoute = KeyCode.W;
    public static KeyCode CreateAirRoute = KeyCode.E;

    public static KeyCode BuildOpenRoadDepot = KeyCode.R;
    public static KeyCode BuildOpenRailDepot = KeyCode.T;
    public static KeyCode BuildOpenAirDepot = KeyCode.Y;

    /// <summary>
    /// Several vehicle bindings reuse keys from other groups. RerouteVehicle shares R with
    /// BuildOpenRoadDepot, VehicleWait shares W with CreateRailRoute, and SellVehicle shares Delete
    /// with DeleteRoute. Nothing in this class checks for or prevents such overlaps.
    /// </summary>
    public static KeyCode DeleteRoute = KeyCode.Delete;
    public static KeyCode RerouteVehicle = KeyCode.R;
    public static KeyCode VehicleWait = KeyCode.W;
    public static KeyCode SelectVehicleConnection = KeyCode.S;
    public static KeyCode SendVehicleToNearestDepot = KeyCode.D;
    public static KeyCode SellVehicle = KeyCode.Delete;

    /// <summary>
    /// These two bindings are read only from files of version 3, so they keep their current values
    /// when an older file is loaded.
    /// </summary>
    public static KeyCode OpenSubsidiaryWindow = KeyCode.H;
    public static KeyCode RemoveFromSubsidiary = KeyCode.J;

    /// <summary>
    /// Map panning and the panel keys below are present only in files of version 2 and later.
    /// </summary>
    public static KeyCode MapPanLeft = KeyCode.LeftArrow;
    public static KeyCode MapPanRight = KeyCode.RightArrow;
    public static KeyCode MapPanUp = KeyCode.UpArrow;
    public static KeyCode MapPanDown = KeyCode.DownArrow;
    
    /// <summary>
    /// Panel shortcuts run from F1 to F11 in the same order the panels are saved, and no binding
    /// here uses F12.
    /// </summary>
    public static KeyCode ShopPanel = KeyCode.F1;
    public static KeyCode DepotsPanel = KeyCode.F2;
    public static KeyCode VehiclesPanel = KeyCode.F3;
    public static KeyCode ConnectionsPanel = KeyCode.F4;
    public static KeyCode DriversPanel = KeyCode.F5;
    public static KeyCode ManagersPanel = KeyCode.F6;
    public static KeyCode SubsidiariesPanel = KeyCode.F7;
    public static KeyCode BankPanel = KeyCode.F8;
    public static KeyCode CompetitionPanel = KeyCode.F9;
    public static KeyCode GoalsPanel = KeyCode.F10;
    public static KeyCode StatisticsPanel = KeyCode.F11;

    // Fixed bindings
    public const KeyCode CloseWindowOpenIngameMenu = KeyCode.Escape;

    /// <summary>
    /// Return and keypad Enter both confirm. Like the other const bindings, these are never written
    /// by Save or read by Load.
    /// </summary>
    public const KeyCode Confirm = KeyCode.Return;
    public const KeyCode ConfirmAlternative = KeyCode.KeypadEnter;

    /// <summary>
    /// Tab and Period both select the next route, and Comma selects the previous one.
    /// </summary>
    public const KeyCode SelectNextRoute = KeyCode.Tab;
    public const KeyCode SelectNextRouteAlternative = KeyCode.Period;
    public const KeyCode SelectPreviousRoute = KeyCode.Comma;

    // Default values of the rebindable bindings
    public const KeyCode DefaultPausePlay = KeyCode.Space;
    /// <summary>
    /// Each Default constant equals the initial value of the matching static field and the literal
    /// assigned in SetDefault. Changing a default means editing all three places so they stay in
    /// step.
    /// </summary>
    public const KeyCode DefaultPlayHalf = KeyCode.Alpha0;
    public const KeyCode DefaultPlay1x = KeyCode.Alpha1;
    public const KeyCode DefaultPlay2x = KeyCode.Alpha2;
    public const KeyCode DefaultPlay4x = KeyCode.Alpha3;

    public const KeyCode DefaultOpenInfoWindow = KeyCode.I;
    public const KeyCode DefaultLocate = KeyCode.L;
    public const KeyCode DefaultCreateRoadRoute = KeyCode.Q;
    public const KeyCode DefaultCreateRailRoute = KeyCode.W;
    public const KeyCode DefaultCreateAirRoute = KeyCode.E;

    public const KeyCode DefaultBuildOpenRoadDepot = KeyCode.R;
    public const KeyCode DefaultBuildOpenRailDepot = KeyCode.T;
    public const KeyCode DefaultBuildOpenAirDepot = KeyCode.Y;

    public const KeyCode DefaultDeleteRoute = KeyCode.Delete;
    public const KeyCode DefaultRerouteVehicle = KeyCode.R;
    public const KeyCode DefaultVehicleWait = KeyCode.W;
    public const KeyCode DefaultSelectVehicleConnection = KeyCode.S;
    public const KeyCode DefaultSendVehicleToNearestDepot = KeyCode.D;
    public const KeyCode DefaultSellVehicle = KeyCode.Delete;

    public const KeyCode DefaultOpenSubsidiaryWindow = KeyCode.H;
    public const KeyCode DefaultRemoveFromSubsidiary = KeyCode.J;

    public const KeyCode DefaultMapPanLeft = KeyCode.LeftArrow;
    public const KeyCode DefaultMapPanRight = KeyCode.RightArrow;
    public const KeyCode DefaultMapPanUp = KeyCode.UpArrow;
    public const KeyCode DefaultMapPanDown = KeyCode.DownArrow;

    public const KeyCode DefaultShopPanel = KeyCode.F1;
    public const KeyCode DefaultDepotsPanel = KeyCode.F2;
    public const KeyCode DefaultVehiclesPanel = KeyCode.F3;
    public const KeyCode DefaultConnectionsPanel = KeyCode.F4;
    public const KeyCode DefaultDriversPanel = KeyCode.F5;
    public const KeyCode DefaultManagersPanel = KeyCode.F6;
    public const KeyCode DefaultSubsidiariesPanel = KeyCode.F7;
    public const KeyCode DefaultBankPanel = KeyCode.F8;
    public const KeyCode DefaultCompetitionPanel = KeyCode.F9;
    public const KeyCode DefaultGoalsPanel = KeyCode.F10;
    public const KeyCode DefaultStatisticsPanel = KeyCode.F11;

    /// <summary>
    /// Raised in this class only by SetDefault, after saving. The null-conditional call there
    /// allows it to have no subscribers.
    /// </summary>
    public static Action OnBindingsChanged;

    /// <summary>
    /// Returns the label shown for a key. Punctuation keys map to their symbol, top-row digits to
    /// the bare digit, keypad keys to a Num prefix and modifiers to short names. Any key not listed
    /// falls back to its enum name. For example, Alpha3 gives 3 and Keypad3 gives Num3.
    /// </summary>
    public static string ToString(KeyCode keyCode)
    {
        switch (keyCode)
        {
            // None is shown as NONE, in capitals, unlike the other names.
            case KeyCode.None:
                return "NONE";
            case KeyCode.Backspace:
                return "Backspace";
            case KeyCode.Tab:
                return "Tab";
            case KeyCode.Clear:
                return "Clear";
            case KeyCode.Return:
                return "Return";
            case KeyCode.Pause:
                return "Pause";
            case KeyCode.Escape:
                // Escape is shortened to Esc, which matches the fixed binding that closes windows.
                return "Esc";
            case KeyCode.Space:
                return "Space";
            case KeyCode.Exclaim:
                return "!";
            case KeyCode.DoubleQuote:
                return "\"";
            case KeyCode.Hash:
                return "#";
            case KeyCode.Dollar:
                return "$";
            case KeyCode.Percent:
                return "%";
            case KeyCode.Ampersand:
                return "&";
            case KeyCode.Quote:
                return "'";
            case KeyCode.LeftParen:
                return "(";
            case KeyCode.RightParen:
                return ")";
            case KeyCode.Asterisk:
                return "*";
            case KeyCode.Plus:
                return "+";
            case KeyCode.Comma:
                return ",";
            case KeyCode.Minus:
                return "-";
            case KeyCode.Period:
                return ".";
            case KeyCode.Slash:
                return "/";
            case KeyCode.Alpha0:
                return "0";
            case KeyCode.Alpha1:
                return "1";
            case KeyCode.Alpha2:
                return "2";
            case KeyCode.Alpha3:
                return "3";
            case KeyCode.Alpha4:
                return "4";
            case KeyCode.Alpha5:
                return "5";
            case KeyCode.Alpha6:
                return "6";
            case KeyCode.Alpha7:
                return "7";
            case KeyCode.Alpha8:
                return "8";
            case KeyCode.Alpha9:
                return "9";
            case KeyCode.Colon:
                return ":";
            case KeyCode.Semicolon:
                return ";";
            case KeyCode.Less:
                return "<";
            case KeyCode.Equals:
                return "=";
            case KeyCode.Greater:
                return ">";
            case KeyCode.Question:
                return "?";
            case KeyCode.At:
                return "@";
            case KeyCode.LeftBracket:
                return "[";
            case KeyCode.Backslash:
                return "\\";
            case KeyCode.RightBracket:
                return "]";
            case KeyCode.Caret:
                return "^";
            case KeyCode.Underscore:
                return "_";
            case KeyCode.BackQuote:
                return "`";
            case KeyCode.A:
                return "A";
            case KeyCode.B:
                return "B";
            case KeyCode.C:
                return "C";
            case KeyCode.D:
                return "D";
            case KeyCode.E:
                return "E";
            case KeyCode.F:
                return "F";
            case KeyCode.G:
                return "G";
            case KeyCode.H:
                return "H";
            case KeyCode.I:
                return "I";
            case KeyCode.J:
                return "J";
            case KeyCode.K:
                return "K";
            case KeyCode.L:
                return "L";
            case KeyCode.M:
                return "M";
            case KeyCode.N:
                return "N";
            case KeyCode.O:
                return "O";
            case KeyCode.P:
                return "P";
            case KeyCode.Q:
                return "Q";
            case KeyCode.R:
                return "R";
            case KeyCode.S:
                return "S";
            case KeyCode.T:
                return "T";
            case KeyCode.U:
                return "U";
            case KeyCode.V:
                return "V";
            case KeyCode.W:
                return "W";
            case KeyCode.X:
                return "X";
            case KeyCode.Y:
                return "Y";
            case KeyCode.Z:
                return "Z";
            case KeyCode.LeftCurlyBracket:
                return "{";
            case KeyCode.Pipe:
                return "|";
            case KeyCode.RightCurlyBracket:
                return "}";
            case KeyCode.Tilde:
                return "~";
            case KeyCode.Delete:
                return "Delete";
            // Keypad keys carry a Num prefix so they are not confused with the top-row digits and
            // symbols above.
            case KeyCode.Keypad0:
                return "Num0";
            case KeyCode.Keypad1:
                return "Num1";
            case KeyCode.Keypad2:
                return "Num2";
            case KeyCode.Keypad3:
                return "Num3";
            case KeyCode.Keypad4:
                return "Num4";
            case KeyCode.Keypad5:
                return "Num5";
            case KeyCode.Keypad6:
                return "Num6";
            case KeyCode.Keypad7:
                return "Num7";
            case KeyCode.Keypad8:
                return "Num8";
            case KeyCode.Keypad9:
                return "Num9";
            case KeyCode.KeypadPeriod:
                return "Num .";
            case KeyCode.KeypadDivide:
                return "Num /";
            case KeyCode.KeypadMultiply:
                return "Num *";
            case KeyCode.KeypadMinus:
                return "Num -";
            case KeyCode.KeypadPlus:
                return "Num +";
            case KeyCode.KeypadEnter:
                return "Num +";
            case KeyCode.KeypadEquals:
                return "Num =";
            case KeyCode.UpArrow:
                return "Up";
            case KeyCode.DownArrow:
                return "Down";
            case KeyCode.RightArrow:
                return "Right";
            case KeyCode.LeftArrow:
                return "Left";
            case KeyCode.Insert:
                return "Insert";
            case KeyCode.Home:
                return "Home";
            case KeyCode.End:
                return "End";
            case KeyCode.PageUp:
                return "PageUp";
            case KeyCode.PageDown:
                return "PageDown";
            case KeyCode.F1:
                return "F1";
            case KeyCode.F2:
                return "F2";
            case KeyCode.F3:
                return "F3";
            case KeyCode.F4:
                return "F4";
            case KeyCode.F5:
                return "F5";
            case KeyCode.F6:
                return "F6";
            case KeyCode.F7:
                return "F7";
            case KeyCode.F8:
                return "F8";
            case KeyCode.F9:
                return "F9";
            case KeyCode.F10:
                return "F10";
            case KeyCode.F11:
                return "F11";
            case KeyCode.F12:
                return "F12";
            case KeyCode.F13:
                return "F13";
            case KeyCode.F14:
                return "F14";
            case KeyCode.F15:
                return "F15";
            case KeyCode.Numlock:
                return "Numlock";
            case KeyCode.CapsLock:
                return "Capslock";
            case KeyCode.RightShift:
                return "Right shift";
            case KeyCode.LeftShift:
                return "Left shift";
            case KeyCode.RightControl:
                return "Right ctrl";
            case KeyCode.LeftControl:
                return "Left ctrl";
            case KeyCode.RightAlt:
                return "Right alt";
            case KeyCode.LeftAlt:
                return "Left alt";
            case KeyCode.RightCommand:
                return "Right cmd";
            case KeyCode.LeftCommand:
                return "Left cmd";
            case KeyCode.LeftWindows:
                return "Left windows";
            case KeyCode.RightWindows:
                return "Right windows";
            case KeyCode.AltGr:
                return "Alt gr";
            case KeyCode.Help:
                return "Help";
            case KeyCode.Print:
                return "Print btn";
            case KeyCode.SysReq:
                return "System req";
            case KeyCode.Break:
                return "Break";
            case KeyCode.Menu:
                return "Menu btn";
            // Any code not listed here, including mouse and joystick buttons, is shown by its enum
            // member name.
            default:
                return keyCode.ToString();
        }
    }

    /// <summary>
    /// Writes the current rebindable bindings to Keybindings.kbd in the save folder: a version int
    /// of 3, then 36 ints (one per binding), for 148 bytes in all. The order of the writes here
    /// defines the file format and must match the order Load reads for version 3.
    /// </summary>
    public static void Save()
    {
        var file = Serializer.SavePath + "/Keybindings.kbd";
        // Creates the save folder if it is absent so the file open below does not fail on a first
        // run. It does nothing when the folder already exists.
        Directory.CreateDirectory(Serializer.SavePath);
        // Opens the existing file or creates a new one, and writing begins at the start of the
        // file.
        var filestream = File.Exists(file) ? File.OpenWrite(file) : File.Create(file);
        var writer = new BinaryWriter(filestream);

        // Format version. Load accepts 0 to 3 and uses it to decide which bindings are present, so
        // adding a binding means raising this number and guarding the new read in Load.
        writer.Write(3);

        // Each KeyCode is stored as its underlying int value.
        writer.Write((int)PausePlay);
        writer.Write((int)PlayHalf);
        writer.Write((int)Play1x);
        writer.Write((int)Play2x);
        writer.Write((int)Play4x);
        writer.Write((int)OpenInfoWindow);
        writer.Write((int)Locate);
        writer.Write((int)CreateRoadRoute);
        writer.Write((int)CreateRailRoute);
        writer.Write((int)CreateAirRoute);
        writer.Write((int)BuildOpenRoadDepot);
        writer.Write((int)BuildOpenRailDepot);
        writer.Write((int)BuildOpenAirDepot);
        writer.Write((int)DeleteRoute);
        writer.Write((int)RerouteVehicle);
        writer.Write((int)VehicleWait);
        writer.Write((int)SelectVehicleConnection);
        writer.Write((int)SendVehicleToNearestDepot);
        writer.Write((int)SellVehicle);

        // The subsidiary keys sit between the vehicle keys and the map keys because Load reads
        // them at that point when the version is 3.
        writer.Write((int)OpenSubsidiaryWindow);
        writer.Write((int)RemoveFromSubsidiary);

        writer.Write((int)MapPanLeft);
        writer.Write((int)MapPanRight);
        writer.Write((int)MapPanUp);
        writer.Write((int)MapPanDown);

        writer.Write((int)ShopPanel);
        writer.Write((int)DepotsPanel);
        writer.Write((int)VehiclesPanel);
        writer.Write((int)ConnectionsPanel);
        writer.Write((int)DriversPanel);
        writer.Write((int)ManagersPanel);
        writer.Write((int)SubsidiariesPanel);
        writer.Write((int)BankPanel);
        writer.Write((int)CompetitionPanel);
        writer.Write((int)GoalsPanel);
        writer.Write((int)StatisticsPanel);

        // Closing the stream flushes the buffered bytes to the file. The BinaryWriter is not
        // closed separately.
        filestream.Close();
    }

    /// <summary>
    /// Reads Keybindings.kbd and overwrites the static fields with the stored values. With older
    /// versions, bindings absent from the file keep whatever value they had. Any exception, such as
    /// a missing file or a file that ends early, is swallowed. In that case the bindings read
    /// before the failure keep their new values and the rest stay unchanged.
    /// </summary>
    public static void Load()
    {
        var file = Serializer.SavePath + "/Keybindings.kbd";
        try
        {
            var filestream = File.OpenRead(file);
            var reader = new BinaryReader(filestream);

            // Ints read after the version: 13 for version 0, 18 for version 1, 34 for version 2
            // and 36 for version 3.
            int version = reader.ReadInt32();

            // A version outside 0 to 3 stops loading and leaves every binding unchanged.
            if (version < 0 || version > 3)
                return;

            // The five speed keys exist from version 1 on, so a version 0 file starts directly
            // with OpenInfoWindow.
            if (version >= 1)
            {
                PausePlay = (KeyCode)reader.ReadInt32();
                PlayHalf = (KeyCode)reader.ReadInt32();
                Play1x = (KeyCode)reader.ReadInt32();
                Play2x = (KeyCode)reader.ReadInt32();
                Play4x = (KeyCode)reader.ReadInt32();
            }
            // Fields from OpenInfoWindow through SelectVehicleConnection appear in every version.
            OpenInfoWindow = (KeyCode)reader.ReadInt32();
            Locate = (KeyCode)reader.ReadInt32();
            CreateRoadRoute = (KeyCode)reader.ReadInt32();
            CreateRailRoute = (KeyCode)reader.ReadInt32();
            CreateAirRoute = (KeyCode)reader.ReadInt32();
            BuildOpenRoadDepot = (KeyCode)reader.ReadInt32();
            BuildOpenRailDepot = (KeyCode)reader.ReadInt32();
            BuildOpenAirDepot = (KeyCode)reader.ReadInt32();
            DeleteRoute = (KeyCode)reader.ReadInt32();
            RerouteVehicle = (KeyCode)reader.ReadInt32();
            VehicleWait = (KeyCode)reader.ReadInt32();
            SelectVehicleConnection = (KeyCode)reader.ReadInt32();
            // SendVehicleToNearestDepot is read between SelectVehicleConnection and SellVehicle,
            // where Save writes it, and only from version 2 on.
            if (version >= 2)
                SendVehicleToNearestDepot = (KeyCode)reader.ReadInt32();
            SellVehicle = (KeyCode)reader.ReadInt32();

            // In version 3 the subsidiary keys come before the map keys, so this check must stay
            // ahead of the version 2 block to keep the reads aligned with the file.
            if (version >= 3)
            {
                OpenSubsidiaryWindow = (KeyCode)reader.ReadInt32();
                RemoveFromSubsidiary = (KeyCode)reader.ReadInt32();
            }

            // The map and panel keys form the tail of every file from version 2 on.
            if (version >= 2)
            {
                MapPanLeft = (KeyCode)reader.ReadInt32();
                MapPanRight = (KeyCode)reader.ReadInt32();
                MapPanUp = (KeyCode)reader.ReadInt32();
                MapPanDown = (KeyCode)reader.ReadInt32();

                ShopPanel = (KeyCode)reader.ReadInt32();
                DepotsPanel = (KeyCode)reader.ReadInt32();
                VehiclesPanel = (KeyCode)reader.ReadInt32();
                ConnectionsPanel = (KeyCode)reader.ReadInt32();
                DriversPanel = (KeyCode)reader.ReadInt32();
                ManagersPanel = (KeyCode)reader.ReadInt32();
                SubsidiariesPanel = (KeyCode)reader.ReadInt32();
                BankPanel = (KeyCode)reader.ReadInt32();
                CompetitionPanel = (KeyCode)reader.ReadInt32();
                GoalsPanel = (KeyCode)reader.ReadInt32();
                StatisticsPanel = (KeyCode)reader.ReadInt32();
            }

            filestream.Close();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Resets every rebindable binding to its default, writes them to disk with Save and then
    /// notifies OnBindingsChanged subscribers, so listeners see values that are already saved.
    /// </summary>
    public static void SetDefault()
    {
        // These literals repeat the Default constants rather than referencing them.
        PausePlay = KeyCode.Space;
        PlayHalf = KeyCode.Alpha0;
        Play1x = KeyCode.Alpha1;
        Play2x = KeyCode.Alpha2;
        Play4x = KeyCode.Alpha3;

        OpenInfoWindow = KeyCode.I;
        Locate = KeyCode.L;
        CreateRoadRoute = KeyCode.Q;
        CreateRailRoute = KeyCode.W;
        CreateAirRoute = KeyCode.E;

        BuildOpenRoadDepot = KeyCode.R;
        BuildOpenRailDepot = KeyCode.T;
        BuildOpenAirDepot = KeyCode.Y;

        DeleteRoute = KeyCode.Delete;
        RerouteVehicle = KeyCode.R;
        VehicleWait = KeyCode.W;
        SelectVehicleConnection = KeyCode.S;
        SendVehicleToNearestDepot = KeyCode.D;
        SellVehicle = KeyCode.Delete;

        OpenSubsidiaryWindow = KeyCode.H;
        RemoveFromSubsidiary = KeyCode.J;

        MapPanLeft = KeyCode.LeftArrow;
        MapPanRight = KeyCode.RightArrow;
        MapPanUp = KeyCode.UpArrow;
        MapPanDown = KeyCode.DownArrow;

        ShopPanel = KeyCode.F1;
        DepotsPanel = KeyCode.F2;
        VehiclesPanel = KeyCode.F3;
        ConnectionsPanel = KeyCode.F4;
        DriversPanel = KeyCode.F5;
        ManagersPanel = KeyCode.F6;
        SubsidiariesPanel = KeyCode.F7;
        BankPanel = KeyCode.F8;
        CompetitionPanel = KeyCode.F9;
        GoalsPanel = KeyCode.F10;
        StatisticsPanel = KeyCode.F11;

        Save();
        OnBindingsChanged?.Invoke();
    }
}
