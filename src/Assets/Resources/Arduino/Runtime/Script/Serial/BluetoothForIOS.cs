/*
 * Provides the iOS Bluetooth transport over BLE only, reporting classic Bluetooth as unsupported
 * and routing each operation through BluetoothLEHardwareInterface. SetBluetoothEnable initializes
 * the plugin and keeps the returned device, which DoSearchBluetooth and DoConnect need before they
 * do anything. DoConnect subscribes to the rx characteristic, so OnReceiveData fills the inherited
 * readBuffer that BufferCount measures. Writes target the tx characteristic of the stored
 * deviceUUID. Enabling, searching and connecting return immediately in the editor.
 */
using System.Collections;
using UnityEngine;

public class BluetoothForIOS : BluetoothBase
{
    /// <summary>
    /// Set by Initialize when enabling and cleared when disabling; while null, searching and
    /// connecting do nothing.
    /// </summary>
    public BluetoothDeviceScript device;
    /// <summary>
    /// Peripheral last subscribed to in DoConnect; every write and DoDisconnect address it, and the
    /// disconnect callback clears it.
    /// </summary>
    string deviceUUID;

    public BluetoothForIOS(MonoBehaviour mono) : base(mono)
    {
    }

    override public int WriteTimeout { get; set; }

    override public int ReadTimeout { get; set; }

    override public int BufferCount { get { return readBuffer.Count; } }

    override public bool IsSupportedBLE { get { return BluetoothDeviceScript.IsSupportedBLE; } }

    override public bool IsSupportedClassic { get { return false; } }

    override public void SetBluetoothEnable(bool enable, System.Action<string> action)
    {
        if (Application.isEditor)
        {
            return;
        }

        // Set before either branch and not cleared in this method.
        isEnablingBluetooth = true;

        if (enable)
        {
            if (!isEnabledBluetooth)
            {
                // The plugin's success and failure callbacks reach action as bool.TrueString or
                // bool.FalseString.
                device = BluetoothLEHardwareInterface.Initialize(true, false, () =>
                {
                    action(bool.TrueString);
                }, () =>
                {
                    action(bool.FalseString);
                });
            }
            else
            {
                // Already enabled, so success is reported at once without initializing again.
                action(bool.TrueString);
            }
        }
        else
        {
            if (isEnabledBluetooth)
            {
                BluetoothLEHardwareInterface.DeInitialize();
            }
            // Cleared whether or not Bluetooth was enabled, so later searches and connects return
            // early.
            device = null;
        }
    }

    override public string[] DoSearchBluetooth(System.Action<string> action)
    {
        if (Application.isEditor)
        {
            return null;
        }

        if (device != null)
        {
            // The scan is filtered to the service uuid and each found peripheral is reported to
            // action as a BleInfo string; results arrive only through this callback, so the
            // returned array is always empty.
            BluetoothLEHardwareInterface.ScanForPeripheralsWithServices(new string[] { BleUUID.service }, (uuid, name, address) =>
             {
                 action(new BleInfo(uuid, name, address).ToString());
             }); ;
        }

        return new string[0];
    }

    override public IEnumerator DoConnect(string portName, CoroutineBool succeed)
    {
        if (Application.isEditor)
        {
            yield break;
        }

        if (device == null)
        {
            yield break;
        }

        Debug.Log("DoConnect : " + portName + ":" + device);

        var done = new CoroutineBool();

        // An empty or null uuid means portName was not found, which skips connecting and marks the
        // wait as done at once.
        var uuid = device.FindUuid(portName);

        if (!string.IsNullOrEmpty(uuid))
        {
            BluetoothLEHardwareInterface.Log("DoConnectBluetooth " + portName + ":" + uuid);

            BluetoothLEHardwareInterface.RemoveCharacteristics();

            BluetoothLEHardwareInterface.ConnectToPeripheral(uuid, null, null, (resultUuid, resultService, resultCharacteristic) =>
            {
                // succeed records whether the reported uuid matches the one requested.
                succeed.data = (resultUuid == uuid);

                // Subscribing only when the uuid differs from the stored one keeps repeated
                // callbacks for the same peripheral from subscribing twice.
                if (deviceUUID != resultUuid)
                {
                    deviceUUID = resultUuid;

                    BluetoothLEHardwareInterface.Log("SubscribeCharacteristic:6E400003-B5A3-F393-E0A9-E50E24DCCA9E");

                    BluetoothLEHardwareInterface.SubscribeCharacteristic(
                        deviceUUID,
                        BleUUID.service,
                        BleUUID.rxCharacteristic,
                        OnNotifyState,
                        OnReceiveData
                    );
                }

                device.DiscoveredCharacteristicAction = null;

                done.data = true;
            });
        }
        else
        {
            BluetoothLEHardwareInterface.Log("Don't ConnectBluetooth " + portName + ":" + uuid);

            done.data = true;
        }

        // Frame times accumulate until done; past 4 seconds the peripheral is disconnected and the
        // wait ends, leaving succeed as it was.
        var timeout = 0.0f;

        while (!done.data)
        {
            timeout += Time.deltaTime;

            yield return null;

            if (timeout > 4.0f)
            {
                BluetoothLEHardwareInterface.Log("Don't ConnectBluetooth2 " + portName + ":" + uuid);

                BluetoothLEHardwareInterface.DisconnectPeripheral(uuid, null);

                break;
            }
        }
    }

    override public IEnumerator WaitForInitialized()
    {
        BluetoothLEHardwareInterface.Log("WaitForInitialized");

        // BLE gets 3 seconds to settle, other generations 0.5, before buffered input is discarded.
        yield return new WaitForSeconds(BluetoothType == BluetoothGeneration.BLE ? 3.0f : 0.5f);

        DiscardInBuffer(true);
    }

    override public IEnumerator DoDisconnect()
    {
        BluetoothLEHardwareInterface.Log("DoDisconnect : " + deviceUUID);

        // Clears connection state; used as the disconnect callback and also called directly if the
        // disconnect takes too long.
        System.Action<string> action = (uuid) =>
        {
            deviceUUID = null;

            IsConnected = false;

        };

        BluetoothLEHardwareInterface.StopScan();

        yield return new WaitForSeconds(1.0f);

        BluetoothLEHardwareInterface.UnSubscribeCharacteristic(deviceUUID, BleUUID.service, BleUUID.rxCharacteristic, OnNotifyState);

        BluetoothLEHardwareInterface.DisconnectPeripheral(deviceUUID, action);

        var accumulateTime = 0;
        // Estimates milliseconds per frame from the target frame rate, falling back to 30: 1000/30
        // rounds to 33, so after 31 frames the total reaches 1023, passes 1000, and action forces
        // IsConnected false.
        var deltaTime = Mathf.RoundToInt(1000.0f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30));

        while (IsConnected)
        {
            accumulateTime += deltaTime;

            if (accumulateTime > 1000)
            {
                action(null);

                yield break;
            }

            yield return null;
        }
    }

    override public bool IsOpen()
    {
        return BluetoothLEHardwareInterface.IsOpen;
    }

    /// <summary>
    /// Only records the rate through SetBaudrate; nothing is sent to the peripheral.
    /// </summary>
    override public void ChangeBaudrate(int baudrate)
    {
        SetBaudrate(baudrate);
    }

    override public void Write(byte[] buffer, int count, bool debug = true)
    {
        if (debug)
        {
            BluetoothLEHardwareInterface.Log("Write : " + buffer.Length + " : " + GetLogString(buffer));
        }

        // A buffer longer than count is trimmed to its first count bytes; otherwise the whole
        // buffer is sent, even when count is larger.
        if (buffer.Length > count)
        {
            var newBuffer = new byte[count];

            System.Array.Copy(buffer, newBuffer, count);

            BluetoothLEHardwareInterface.WriteCharacteristic(
                deviceUUID,
                BleUUID.service,
                BleUUID.txCharacteristic,
                newBuffer, newBuffer.Length, false, null);
        }
        else
        {
            BluetoothLEHardwareInterface.WriteCharacteristic(
            deviceUUID,
            BleUUID.service,
            BleUUID.txCharacteristic,
            buffer, buffer.Length, false, null);
        }
    }

    override public void Write(string data, bool debug = true)
    {
        var buffer = GetBytes(data);

        if (debug)
        {
            BluetoothLEHardwareInterface.Log("Write : " + data + ":" + GetLogString(buffer));
        }

        BluetoothLEHardwareInterface.WriteCharacteristic(
            deviceUUID,
            BleUUID.service,
            BleUUID.txCharacteristic,
            buffer, buffer.Length, false, null);
    }

    override public void WriteLine(string data, bool debug = true)
    {
        // Null or empty data sends CR LF, while other data gets only LF appended, so "abc" becomes
        // "abc\n".
        var buffer = string.IsNullOrEmpty(data)
            ? new byte[] { 0x0D, 0x0A }
            : GetBytes(string.Format("{0}\n", data));

        if (debug)
        {
            BluetoothLEHardwareInterface.Log("WriteLine : " + data + ":" + GetLogString(buffer));
        }

        BluetoothLEHardwareInterface.WriteCharacteristic(
            deviceUUID,
            BleUUID.service,
            BleUUID.txCharacteristic,
            buffer, buffer.Length, false, null);
    }

    /// <summary>
    /// No reopen step is needed here, so the coroutine ends at once.
    /// </summary>
    override public IEnumerator ReopenMagicString(bool magicString)
    {
        yield break;
    }

    private void OnNotifyState(string state)
    {
        BluetoothLEHardwareInterface.Log("OnNotifyState : " + state);
    }

    private void OnReceiveData(string characteristic, byte[] data)
    {
        // Each notification's bytes are appended in arrival order, growing BufferCount.
        for (var i = 0; i < data.Length; i++)
        {
            readBuffer.Enqueue(data[i]);
        }
    }
}
