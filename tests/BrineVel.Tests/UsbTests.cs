/*
 * With USB_DEVICE_ADDRESS cleared, opening the singleton handler must throw a driver-init
 * SerialDriverException carrying the "not found" message. The finally block closes the shared
 * handler even when an assertion fails.
 */
using System;
using RennoRen;
using Xunit;

namespace BrineVel.Tests
{
    public class UsbTests
    {
        [Fact]
        public void openWithoutADeviceFailsAsADriverInitError()
        {
            Environment.SetEnvironmentVariable("USB_DEVICE_ADDRESS", null);
            USBSerialHandler handler = USBSerialHandler.getInstance();
            try
            {
                SerialDriverException ex = Assert.Throws<SerialDriverException>(() => handler.open());
                Assert.True(ex.isInitDriverException());
                Assert.Equal("Регистратор не найден", ex.Message);
            }
            finally
            {
                handler.close();
            }
        }
    }
}
