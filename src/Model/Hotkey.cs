/*
 * Models a global keyboard shortcut that sets the Busylight to a stored color and an optional
 * sound. Keys captured in the editor collect in a private list through AddKey. SaveAndReregister
 * turns them into a Win32 modifier mask and a virtual-key code, registers the new combination
 * against the shared message window, and writes the settings under HotKeys\label through the
 * Registry helper. The registration id is derived from modifier, keycode and window handle, so it
 * must be computed from the old values before they change. SetBusylight applies the color and
 * sound and records them as the manual action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using melsaTor.BusylightManager;
using melsaTor.Converters;
using melsaTor.ViewModel;

namespace melsaTor.Model
{
 

    public class Hotkey : BLColor, INotifyPropertyChanged
    {
        /// <summary>
        /// These are the Win32 RegisterHotKey modifier flags, combined by OR: Ctrl+Shift is 0x0006.
        /// </summary>
        public const int NOMOD = 0x0000;
        public const int ALT = 0x0001;
        public const int CTRL = 0x0002;
        public const int SHIFT = 0x0004;
        public const int WIN = 0x0008;
        public string label { get; set; }
        public bool IsSaved { get; set; } = false;

        /// <summary>
        /// Null means no sound. SaveToRegistry writes it as 0, and SetBusylight treats null and the
        /// zero clip alike.
        /// </summary>
        private Busylight.BusylightSoundClip? _busylightsound = null;
        public Busylight.BusylightSoundClip? busylightsound { get => _busylightsound; set => _busylightsound = value; }

        public BusylightSoundModel sound
        {
            get
            {
                // With no clip, the silent model is returned. A clip missing from busylightSounds
                // makes Find return null.
                var retVal = BLProperties.SilentSound;
                if (busylightsound.HasValue)
                {
                    retVal = BLProperties.busylightSounds.Find(x => x.SoundClip == busylightsound);
                }
               return retVal;
            }
            // Setting no model stores no sound.
            set { busylightsound = value?.SoundClip; }
        }


        /// <summary>
        /// Win32 virtual-key code of the non-modifier key; it is 0 when none was captured.
        /// </summary>
        public byte keycode { get; set; }
        public byte modifier { get; set; }
        public IntPtr hWnd
        {
            get
            {
                // Every hotkey uses the window handle held by ViewModelHotKeys.messageHandler, for
                // both registering and unregistering.
                return ViewModelHotKeys.messageHandler.WindowHandle;
            }
        }
        public int id
        {
            get
            {
                // Register and unregister both pass this id, which changes with modifier and
                // keycode, so unregistering must happen before those fields change.
                return this.GetHashCode();
            }
        }
        /// <summary>
        /// Worked example: Ctrl (2) with keycode 0x41 gives 0x200 ^ 0x41 = 0x241, which is then
        /// XORed with the window handle.
        /// </summary>
        public override int GetHashCode()
        {
            // The modifier sits above the keycode's byte, so each combination on a window has its
            // own id.
            return (modifier << 8) ^ keycode ^ hWnd.ToInt32();
        }

        public bool IsSuccessFullRegistered { get; set; }
        public string ActiveHotKey
        {
            get
            {
                // Modifiers are listed in the order Shift, Alt, Ctrl, Win, then the key: modifier
                // 3 with keycode 0x41 reads "Alt + Ctrl + A".
                string hotkey = "";
                if ((this.modifier & Hotkey.SHIFT) > 0)
                    hotkey += "Shift + ";
                if ((this.modifier & Hotkey.ALT) > 0)
                    hotkey += "Alt + ";
                if ((this.modifier & Hotkey.CTRL) > 0)
                    hotkey += "Ctrl + ";
                if ((this.modifier & Hotkey.WIN) > 0)
                    hotkey += "Win + ";
                hotkey += TranslateKey(KeyInterop.KeyFromVirtualKey(keycode));
                return hotkey;
            }
        }
        private ObservableCollection<Key> _pressedkeys = new ObservableCollection<Key>();

        public string pressedkeys
        {
            get
            {
                string keys = string.Empty;
              
                // The keys are sorted with KeyTypeComparer and then joined with single spaces.
                var linqResult = _pressedkeys.OrderBy(x => x, new KeyTypeComparer());
                foreach (var key in linqResult)
                {
                    keys += TranslateKey(key) + " ";
                }
                return keys.Trim();
            }
        }

        private string TranslateKey(Key key)
        {
            string translatedkey = string.Empty;
            switch (key)
            {
                case Key.LeftCtrl:
                case Key.RightCtrl:
                    translatedkey = "Ctrl";
                    break;
                case Key.LeftAlt:
                case Key.RightAlt:
                // WPF reports Key.System for keys pressed while Alt is held, so it is also shown
                // as Alt.
                case Key.System:
                    translatedkey = "Alt";
                    break;
                case Key.LeftShift:
                case Key.RightShift:
                    translatedkey = "Shift";
                    break;
                default:
                    translatedkey = key.ToString();
                    break;
            }

            // Digit-row keys would print as D0 to D9, so they are shown as the bare digit: Key.D7
            // becomes "7".
            if (key >= Key.D0 &&
                key <= Key.D9)
            {
                translatedkey = ((int)key - (int)Key.D0).ToString();
            }

            return translatedkey;
        }

        public void AddKey(Key key)
        {
            if (key == Key.Escape) //Escape , abort editing and clear list
            {
                _pressedkeys.Clear();
            }
            else if (key == Key.Return) // Return, finish editing
            {
               // ignore Return
            }
            else if(!_pressedkeys.Contains(key))
            {
                // A key pressed twice is listed once.
                _pressedkeys.Add(key);
            }
            // Notifications go out after every key, Return included, so the captured text and
            // ButtonsPressed are refreshed.
            RaisePropertyChanged("pressedkeys");
            RaisePropertyChanged("ButtonsPressed");

        }
        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
        internal bool Active = false;
        /// <summary>
        /// Setting true marks the hotkey active before calling RegisterHotKey, which registers only
        /// when IsActive is already true. RegisterHotKey then overwrites Active and
        /// IsSuccessFullRegistered with the Win32 result. Both branches save the new state.
        /// </summary>
        public bool IsActive {
            get
            {
                return Active;
            }
            set
            {
                if (value)
                {

                    Active = value;
                    IsSuccessFullRegistered = value;
                    this.RegisterHotKey();
                    this.SaveToRegistry();
                }
                else
                {

                    Active = false;
                    IsSuccessFullRegistered = false;
                    this.UnRegisterHotKey();               
                    this.SaveToRegistry();

                }
                this.RaisePropertyChanged("IsActive");
                this.RaisePropertyChanged("IsSuccessFullRegistered");
            }
        }
        public bool UnRegisterHotKey()
        {
            // Only Active is cleared here; IsSuccessFullRegistered keeps its value.
            this.Active = false;
            return UnregisterHotKey(hWnd, this.id);

        }

        public bool ButtonsPressed
        {
            get
            {
                return _pressedkeys.Count > 0;
            }
        }

        public bool RegisterHotKey()
        {
            bool retVal = true;
            if (this.IsActive )
            {
                // A false result, such as when the combination is already registered elsewhere,
                // leaves the hotkey inactive.
                retVal = RegisterHotKey(hWnd, this.id, modifier, keycode);
                this.IsSuccessFullRegistered = retVal;
                this.Active = retVal;
            }
            else
            {
                // An inactive hotkey makes no Win32 call and reports false.
                retVal = false;
            }
            return retVal;

        }
        public void RemoveFromRegistry()
        {
            Registry.RemoveKey("Hotkeys", label);
        }

        /// <summary>
        /// A captured combination can hold Ctrl, Alt, Shift and Win.
        /// </summary>
        public byte GetModifierFromKeylist(ObservableCollection<Key> pressedkeys)
        {
            // Each modifier key ORs in its flag and other keys are ignored: LeftCtrl, RightShift
            // and A give 0x0006.
            byte mod = 0;
            foreach (var key in pressedkeys)
            {
                switch (key)
                {
                    case Key.LeftCtrl:
                    case Key.RightCtrl:
                        mod = (byte)(mod | Hotkey.CTRL);
                        break;
                    case Key.LeftAlt:
                    case Key.RightAlt:
                    case Key.System:
                        mod = (byte)(mod | Hotkey.ALT);
                        break;
                    case Key.LeftShift:
                    case Key.RightShift:
                        mod = (byte)(mod | Hotkey.SHIFT);
                        break;
                    case Key.LWin:
                    case Key.RWin:
                        mod = (byte)(mod | Hotkey.WIN);
                        break;
                    default:
                        break;
                }
            }

            return mod;

        }

        public byte GetKeyFromKeylist(ObservableCollection<Key> pressedkeys)
        {
            // Returns the virtual-key code of the first non-modifier key in list order, or 0 when
            // the list holds only modifiers.
            byte keycode = 0;

            foreach (var key in pressedkeys)
            {
                // LeftShift through RightAlt is the contiguous WPF range covering Shift, Ctrl and
                // Alt, and System stands for Alt. LWin and RWin are the Win modifier.
                if ((key >= Key.LeftShift && key <= Key.RightAlt) ||
                 key == Key.System || key == Key.LWin || key == Key.RWin)
                {
                    continue;
                }
                keycode = (byte)KeyInterop.VirtualKeyFromKey(key);
                return keycode;
            }
            return keycode;
        }
        public void SaveAndReregister()
        {
            // With nothing captured, the current settings are saved unchanged.
            if (_pressedkeys.Count > 0)
            {
                byte mod = GetModifierFromKeylist(_pressedkeys);
                byte key = GetKeyFromKeylist(_pressedkeys);
                // The captured list is cleared before the comparison, so both branches leave the
                // editor empty.
                _pressedkeys.Clear();
                // An unchanged combination returns early, without saving or registering again.
                if (mod != modifier || key != keycode)
                {

                    bool active = this.Active;
                    // Unregisters with the id of the old combination, before modifier and keycode
                    // change.
                    this.UnRegisterHotKey();


                    modifier = mod;
                    keycode = key;
                    RaisePropertyChanged("ActiveHotKey");

                    // UnRegisterHotKey cleared Active; an active hotkey registers its new
                    // combination.
                    this.Active = active;
                    this.RegisterHotKey();
                }
                else
                {
                    RaisePropertyChanged("pressedkeys");
                    RaisePropertyChanged("ButtonsPressed");
                    return;
                }
            }
            SaveToRegistry();
            RaisePropertyChanged("pressedkeys");
            RaisePropertyChanged("ButtonsPressed");
            RaisePropertyChanged("IsSuccessFullRegistered");
        }

        public void SaveToRegistry()
        {
            // Values are stored under HotKeys\label, and the key is created on the first save.
            if (!Registry.KeyExists("HotKeys", label))
            {
                Registry.CreateKey("HotKeys", label);
            }
            Registry.SetStringValue("HotKeys\\" + label, "color", color);
            Registry.SetStringValue("HotKeys\\" + label, "busylightcolor", busylightcolor);
            if (this.busylightsound.HasValue)
            {
                Registry.SetDwordValue("HotKeys\\" + label, "busylightsound", (int)this.busylightsound.Value);
            }
            else
            {
                // No sound is stored as 0, the same value a zero clip would get.
                Registry.SetDwordValue("HotKeys\\" + label, "busylightsound", 0);
            }
            Registry.SetDwordValue("HotKeys\\" + label, "keycode", keycode);
            Registry.SetDwordValue("HotKeys\\" + label, "modifier", modifier);
            Registry.SetDwordValue("HotKeys\\" + label, "Active", IsActive ? 1 : 0);
            IsSaved = true;
        }

        public void SetBusylight()
        {
            // Null and the zero clip both count as no sound here.
            if (this.busylightsound.GetValueOrDefault() == default(Busylight.BusylightSoundClip))
            {
                // Black, with or without an alpha byte and in any letter case, turns the light off
                // through Logout instead of lighting it.
                if (this.busylightcolor.ToLower() == "#ff000000" || this.busylightcolor.ToLower() == "#000000")
                {
                    BusylightManager.BusylightManager.Logout("Manual Changer");
                }
                else
                {
                    BusylightManager.BusylightManager.Light("Manual Changer", "Hotkey", this.label, this.busylightcolor, this.color, "");
                }

            }
            else
            {
                // With a sound, the color is set first, and then the alert plays at the current
                // volume and ring-tone length.
                BusylightManager.BusylightManager.Light("Manual Changer", "Hotkey", this.label, this.busylightcolor, this.color, "");
                BusylightManager.BusylightManager.AlertSpecificTime("Manual Changer", "Hotkey", this.label, this.busylightcolor, this.color, (int)this.busylightsound.GetValueOrDefault(), BLProperties.ActualBusylightVolume, BLProperties.ringtonelengthproperty, "");
            }
            // This is recorded even after Logout, so the manual action names this hotkey.
            BLProperties.ManualBusylightAction = this.label;
            BLProperties.ManualBusylightColor = this.busylightcolor;
            BLProperties.ManualBusylightGUIColor = this.color;
        }
    }
}
