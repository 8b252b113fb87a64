/*
 * Declares USB handling: registering a receiver, tracking connected devices, and sending commands
 * that return text asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PriraLix.MobileErp
{
    public interface IUsbDeviceManager
    {
        void RegisterUsbReceiver();
        void UnregisterUsbReceiver();
        void UpdateLastConnectedDevice(string deviceDescription, int vendorID , bool connected = true);
        List<string> ConnectedDevices();

        Task<string> ExecuteCommand(string cmd, UsbParameters parametr = null );

    }
}
