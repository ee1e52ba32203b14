using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.IO.Ports;

public class PlatformPluginsManager : SingletonBase<PlatformPluginsManager>
{
    public static readonly bool IsComputer = true;
    public static readonly bool IsUnix = false;
    public static readonly bool IsApple = false;
    public static readonly bool IsMobile = false;
    public static readonly bool IsMobileEmulation = false;
    public static readonly bool IsWindows = true;
    public static readonly bool IsOSX = false;
    public static readonly bool IsAndroid = false;
    public static readonly bool IsIOS = false;
    public static readonly string portPrefix = "\\\\.\\";

    ManagerMain _guiMain ;
    public ManagerMain GUIMain
    {
        get
        {
            if (_guiMain == null)
            {
                _guiMain = GUIMainBase.Instance as ManagerMain;
            }
            return _guiMain;
        }
    }

    public static string openOpenFilePanel(string path, string fileExtensions)
    {
        return null;
    }
    public static string openSaveFilePanel(string path, string fileExtensions)
    {
        return null;
    }
    
    public static string ConvertNfdToNfc(string path)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.OSXWebPlayer ||
            Application.platform == RuntimePlatform.OSXDashboardPlayer)
        {
            return path;
        }
        return path;
    }
    public static string CombineStrings(string string1, string string2)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.OSXWebPlayer ||
            Application.platform == RuntimePlatform.OSXDashboardPlayer)
        {
            return string1 + string2;
        }
        return string1 + string2;
    }

    public static BluetoothBase bluetooth { get; protected set; }

    public static string Selected { get; set; }
    public static bool IsNotSelectedPort { get { return string.IsNullOrEmpty(Selected); } }


    protected override void OnAwake()
    {
        base.OnAwake();

        bluetooth = new BluetoothForWindows(this);
    }
    protected override void OnDestroy()
    {
    }

    public void OSXLog(string message)
    {
        UnityEngine.Debug.LogWarning("OSX_CALL : " + message);
    }

    public static void UnityLog(string message)
    {
        #if UNITY_EDITOR
        UnityEngine.Debug.Log(message);
        #endif
    }

    public static void OnError(COMM_RESULT log)
    {
        if(log == COMM_RESULT.TX_FAIL && bluetooth.IsOpen())
        {
            SingletonBase<PlatformPluginsManager>.Instance.StartCoroutine(bluetooth.DoDisconnect());
        }
    }

    public void SetStartPath()
    {
    } 

    public static Exception Error;

    public IEnumerator RequestSetBluetoothEnable(bool enable)
    {
        bluetooth.SetBluetoothEnable(enable, onResultSetBluetoothEnable);
        
        while(bluetooth.isEnablingBluetooth)
        {
            yield return null;
        }
        
        yield return new WaitForSeconds(0.2f);
    }
    public void onResultSetBluetoothEnable(string result)
    {
        bluetooth.isEnabledBluetooth = (result == bool.TrueString);
        bluetooth.isEnablingBluetooth = false;
    }

    //-----------------------------------------------------------------

    public bool debugNow;
    public int debugCount;
    public bool bluetoothIndicator;

    public int syncReadTry;
    public int syncReadError;
    
    public IEnumerator RequestSearchBluetooth()
    {
        string[] bondedBluetoothes = null;
        GUIMainBase.Instance.dimWindow.Open();
        yield return StartCoroutine(RequestSetBluetoothEnable(true));        
        GUIMainBase.Instance.dimWindow.Close();
        if(portWindow.IsValidFilter() == false)
        {
            portWindow.OnClickChangeFilter();
            yield break;
        }

        if (bluetooth.isEnabledBluetooth)
        {
            bondedBluetoothes = bluetooth.DoSearchBluetooth(onResultSearchBluetooth);
            recentAddress = Configuration.GetValue("recentDevice");

            UnityEngine.Debug.LogWarning("recentDeviceID : " + recentAddress);

            if (!string.IsNullOrEmpty(recentAddress))
            {
                List<string> bondedBluetoothList = new List<string>(bondedBluetoothes);
                string recentDeviceFullName =  bondedBluetoothList.Find((b) => Tool.SplitNewline(b)[1] == recentAddress);
                if (!string.IsNullOrEmpty(recentDeviceFullName))
                {
                    bondedBluetoothList.Remove(recentDeviceFullName);
                    bondedBluetoothList.Insert(0, recentDeviceFullName);

                    bondedBluetoothes = bondedBluetoothList.ToArray();
                }
                else
                {
                    if (IsBT110(recentAddress))
                    {
                        bondedBluetoothList.Insert(0, string.Format("NORSALIO_{0}\n{1}", "BT-110", recentAddress));
                    }
                    else if (IsBT210(recentAddress))
                    {
                        bondedBluetoothList.Insert(0, string.Format("NORSALIO_{0}\n{1}", "BT-210", recentAddress));
                    }
                    else
                    {
                        if(!recentAddress.Contains("COM"))
                        {
                            bondedBluetoothList.Insert(0, string.Format("NORSALIO_{0}\n{1}", "BT-410", recentAddress));
                        }
                    }
                    bondedBluetoothes = bondedBluetoothList.ToArray();
                }
            }
        }
        
        portWindow.LoadPortList(bondedBluetoothes);

        yield break;
    }

    protected void onResultSearchBluetooth(string device)
    {
        UnityEngine.Debug.Log("onResultSearchBluetooth : " + device);
        if(onFindDeviceAction != null)
        {
            onFindDeviceAction(device);
        }
    }

    public System.Action<string> onFindDeviceAction;
    public string recentAddress;

    public DialogPortWindow portWindow;

    public IEnumerator RequestConnectBluetooth(string portName, CoroutineBool succeed)
    {
        if(IsWindows || IsOSX)
        {
            CheckPortType(portName);
        }

        if(IsMobile || IsOSX)
        {
            CheckBluetoothGeneration(portName);
        }

        yield return StartCoroutine(RequestSetBluetoothEnable(true));
        if(bluetooth.isEnabledBluetooth == false)
        {
            yield break;
        }

        if(Application.isEditor == false && IsIOS)
        {
            BluetoothForIOS bt = bluetooth as BluetoothForIOS;

            if (bt.device.discovered.Count == 0)
            {
                yield return StartCoroutine(RequestSearchBluetooth());
                yield return new WaitForSeconds(3);
            }
        }

        BluetoothBase.ResultAndroidConnected  = false;

        yield return StartCoroutine(bluetooth.DoConnect(portName, succeed));
        if (succeed.data || BluetoothBase.ResultAndroidConnected)
        {
            yield return StartCoroutine(bluetooth.WaitForInitialized());

            succeed.data = true;

            BluetoothBase.IsConnected = true;
        
            bluetooth.DiscardInBuffer(false);

            if(IsMobile)
            {
                portWindow.ReloadPortList();
            }
        }       
    }

    public static void CheckPortType(string portName)
    {
        string[] portList = GetSerialPorts();

        bluetooth.isMicroUSB = false;
        bluetooth.isBluetoothSerial = false;
        bluetooth.isFTDI_HL = false;
        bluetooth.isFTDI_RL = false;

        for (int i = 0; i < portList.Length; i++)
        {
            if (portList[i].EndsWith("\n" + portName))
            {
                string[] splitList = Tool.SplitNewline(portList[i]);
                string deviceName = splitList[0];

                if (deviceName == "NORSALIO Virtual COM Port")
                {
                    bluetooth.isMicroUSB = true;
                }

                if (deviceName == SingletonBase<Localization>.Instance.Get("Bluetooth Serial Port"))
                {
                    bluetooth.isBluetoothSerial = true;
                }

                if (deviceName.Contains(SingletonBase<Localization>.Instance.Get("USB Serial Port")))
                {
                    if (deviceName.Contains("(2.0)"))
                    {
                        bluetooth.isFTDI_HL = true;
                    }
                    if (deviceName.Contains("(1.0)"))
                    {
                        bluetooth.isFTDI_RL = true;
                    }
                }

                break;
            }
        }
    }

    public static bool CheckMicroUSB(string portName)
    {
        if(IsWindows || IsOSX)
        {
            string[] portList = GetSerialPorts();

            for (int i = 0; i < portList.Length; i++)
            {
                if (portList[i].EndsWith("\n" + portName))
                {
                    string[] splitList = Tool.SplitNewline(portList[i]);
                    string deviceName = splitList[0];               
                    
                    return deviceName == "NORSALIO Virtual COM Port";
                }
            }
        }
        return false;
    }

    public static bool CheckBluetoothSerial(string portName)
    {
        if(IsWindows || IsOSX)
        {
            string[] portList = GetSerialPorts();
            
            for (int i = 0; i < portList.Length; i++)
            {
                if (portList[i].EndsWith("\n" + portName))
                {
                    string[] splitList = Tool.SplitNewline(portList[i]);
                    string deviceName = splitList[0];               
                    
                    return deviceName == SingletonBase<Localization>.Instance.Get("Bluetooth Serial Port");
                }
            }
        }
        
        return false;
    }

    protected void onResultConnectBluetooth(string result)
    {
        UnityEngine.Debug.Log("onResultConnectBluetooth : " + result);
        BluetoothBase.ResultAndroidConnected = (result == bool.TrueString);
        bluetooth.isConnectingBluetooth = false;
    }

    public void onResultLostConnection(string log)
    {
        UnityEngine.Debug.LogWarning("onResultLostConnection : " + log);
        try 
        {
            if (bluetooth.IsOpen() && bluetooth.clickedDisconnect == false )
            {
                OnError(COMM_RESULT.TX_FAIL);
            }
        }
        catch(Exception e)
        {
            UnityEngine.Debug.LogWarning("onResultLostConnection try call onError! : " + e);
        }
        bluetooth.isDownloadingBigData = false;
        BluetoothBase.IsConnected = false;
        bluetooth.clickedDisconnect = false;
    }

    public static bool IsBT110(string macAddress)
    {
        return macAddress.StartsWith("00:19:01");
    }

    public static bool IsBT210(string macAddress)
    {
        return macAddress.StartsWith("B8:63:BC")
            || macAddress.StartsWith("B2:10:FF");
    }

    public static void CheckBluetoothGeneration(string portName)
    {
        if(IsBT110(portName))
        {
            bluetooth.BluetoothType = BluetoothGeneration.Classic;
        }
        else if(IsBT210(portName))
        {
            bluetooth.BluetoothType = BluetoothGeneration.Classic;
        }
        else
        {
            bluetooth.BluetoothType = BluetoothGeneration.BLE;
        }
    }

    public static string ConvertAddressPrefix(string address)
    {
        return portPrefix + address;
    }

    public static string[] GetSerialPortsLite()
    {
        string[] na = SerialPort.GetPortNames();

        if (na == null)
        {
            na = new string[0];
        }

        return na;
    }

    public static string[] GetSerialPorts()
    {
        List<string> resultList = new List<string>();

        if(IsUnix)
        {
            string[] na = SerialPort.GetPortNames();
            for (int i = 0; i < na.Length; i++)
            {
                resultList.Add(string.Format("{0}\n{1}", SingletonBase<Localization>.Instance.Get("Serial Port"), na[i].Replace(portPrefix, string.Empty)));
            }
                
            if(resultList.Count == 0)
            {
                string[] names = Directory.GetFiles("/dev/");
                for (int i = 0; i < names.Length; i++)
                {
                    if (names[i].StartsWith(portPrefix))
                    {
                        if (!names[i].Contains("Modem") && !names[i].Contains("Incoming"))
                        {
                            string info = names[i].Replace(portPrefix, string.Empty);
                            UnityEngine.Debug.LogWarning("portInfo : " + info);

                            if (info.Contains("usbserial-"))
                            {
                                resultList.Add(string.Format("{0}\n{1}", SingletonBase<Localization>.Instance.Get("USB Serial Port"), info));
                            }
                            else if (info.Contains("BT-110") || info.Contains("BT-210"))
                            {
                                resultList.Add(string.Format("{0}\n{1}", SingletonBase<Localization>.Instance.Get("Bluetooth Serial Port"), info));
                            }
                            else if (info.Contains("usbmodem"))
                            {
                                resultList.Add(string.Format("{0}\n{1}", SingletonBase<Localization>.Instance.Get("NORSALIO Virtual COM Port"), info));
                            }
                            else
                            {
                                UnityEngine.Debug.LogWarning("UNKNOWN DEVICE : " + info);
                                resultList.Add(string.Format("{0}\n{1}", SingletonBase<Localization>.Instance.Get("Serial Port"), info));
                            }
                        }
                    }
                }
            }
        }
        else
        {
            Guid portsClassGuid = Win32.DeviceClasses["Port"];

            var ftdiNodes = from d in DeviceTree.Cached.DeviceNodes
                            where d.ClassGuid == portsClassGuid
                            select d;

            foreach (var ftdi in ftdiNodes)
            {
                try
                {
                    if (ftdi.EnumeratorName == Win32.FtdiEnumeratorName)
                    {
                        if (ftdi.HardwareID.Contains("PID_6014"))
                        {
                            resultList.Add(string.Format("{0} (2.0)\n{1}", SingletonBase<Localization>.Instance.Get("USB Serial Port"), Tool.SplitParentheses(ftdi.FriendlyName)[1]));
                        }
                        else if (ftdi.HardwareID.Contains("PID_6001"))
                        {
                            resultList.Add(string.Format("{0} (1.0)\n{1}", SingletonBase<Localization>.Instance.Get("USB Serial Port"), Tool.SplitParentheses(ftdi.FriendlyName)[1]));
                        }
                        else
                        {
                            resultList.Add(string.Format("{0}\n{1}", SingletonBase<Localization>.Instance.Get("USB Serial Port"), Tool.SplitParentheses(ftdi.FriendlyName)[1]));
                        }
                    }
                    else if (ftdi.EnumeratorName == Win32.BtEnumeratorName)
                    {
                        if (ftdi.HardwareID.EndsWith("0000"))
                        {
                            continue;
                        }
                        resultList.Add(string.Format("{0}\n{1}", SingletonBase<Localization>.Instance.Get("Bluetooth Serial Port"), Tool.SplitParentheses(ftdi.FriendlyName)[1]));
                    }
                    else if (ftdi.EnumeratorName == Win32.UsbEnumeratorName && ftdi.HardwareID.Contains("VID_FFF1"))
                    {
                        resultList.Add(string.Format("{0}\n{1}", SingletonBase<Localization>.Instance.Get("NORSALIO Virtual COM Port"), Tool.SplitParentheses(ftdi.FriendlyName)[1]));
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("UNKNOWN DEVICE : " + ftdi.EnumeratorName + ":" + ftdi.FriendlyName + ":" + ftdi.HardwareID);
                        resultList.Add(string.Format("{0}\n{1}", SingletonBase<Localization>.Instance.Get("Unknown Serial Port"), Tool.SplitParentheses(ftdi.FriendlyName)[1]));
                    }
                }
                catch(Exception)
                {
                }
            }

            if(resultList.Count == 0)
            {
                string[] portList = SerialPort.GetPortNames();
                for (int i = 0; i < portList.Length; i++)
                {
                    resultList.Add(string.Format("{0}\n{1}", SingletonBase<Localization>.Instance.Get("Serial Port"), portList[i]));
                }
            }
        }

        return resultList.ToArray();
    }

    public static OSXFileWindow osxFileWindow = new OSXFileWindow();

    public static IFileWindow GetFileWindow()
    {
        if (IsOSX)
        {
            return osxFileWindow;
        }
        else if(IsAndroid)
        {
            return GUIMainBase.Instance.fileWindow;
        }
        else if(IsIOS)
        {
            return GUIMainBase.Instance.fileWindow;
        }
        throw new NotImplementedException("this method is not implementation in platform!");
    }

    protected bool _isIninitializedPath;

    public void ConnectedMessage(bool succeedOrFailed)
    {
        if(succeedOrFailed)
        {
            GUIMainBase.Log(GUIMainBase.LogType.Notice, string.Format("{0}\n\n[{1}]"
                , SingletonBase<Localization>.Instance.Get("msg_DeviceConnected")
                , Selected)
                , true);
        }
        else
        {
            if(IsMobile)
            {
                GUIMainBase.Log(GUIMainBase.LogType.Error, "msg_NotFoundBluetooth", true);
            }
            else
            {
                string message;
                Exception Error = PlatformPluginsManager.Error;

                if(Error == null || string.IsNullOrEmpty(Error.Message))
                {
                    message = "msg_NotFoundDevice";
                }
                else
                {

                    if(Error.Message.Contains("does not exist."))
                    {
                        message = string.Format("{0}\n\n[{1}]", SingletonBase<Localization>.Instance.Get("msg_NotFoundPort"), Selected);
                    }
                    else
                    {
                        message = string.Format("{0}\n[{1}]", Error.Message, Selected);
                    }
                }
                GUIMainBase.Log(GUIMainBase.LogType.Error, message, true);
            }
        }
    }


	public TextAsset[] localizations;
}
