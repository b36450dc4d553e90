using System;
using System.IO;
using System.Threading;
using UsbCan;

namespace DbwLogger
{
    public partial class FormMain
    {
        private partial class DeviceThreads
        {
            private UsbCanDevice device_;
            private StreamWriter file_;

            /// <summary>
            /// Records the device at location_ into filename_ until threadRequestStop or until the
            /// device is unplugged. Each message on a channel whose bit is set in bits_ is written
            /// as one line "CHANNEL ID DATA" (ID and DATA in hex) and counted; bus errors are
            /// counted whatever the bits.
            /// </summary>
            private void threadRecord()
            {
                try
                {
                    device_ = findDevice(location_);
                    if (device_ == null || !device_.Open())
                    {
                        status_ = "Could not open the device";
                        return;
                    }
                    file_ = new StreamWriter(filename_, false);
                    status_ = "Recording into " + filename_;
                    while (!stop_)
                    {
                        UsbCanMessage message;
                        if (!device_.Read(out message))
                        {
                            status_ = "Device unplugged, recording stopped";
                            return;
                        }
                        if (message == null)
                        {
                            Thread.Sleep(10);
                        }
                        else if (message.Error)
                        {
                            incError(message.Channel, message.ErrorRx, message.ErrorTx);
                        }
                        else if ((bits_ & (1 << (int)message.Channel)) != 0)
                        {
                            file_.WriteLine("{0} {1:X} {2}", message.Channel, message.Id, BitConverter.ToString(message.Data).Replace("-", ""));
                            incCount(message.Channel);
                        }
                    }
                    file_.Close();
                    status_ = "Recording stopped";
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    status_ = "Could not write " + filename_;
                }
                finally
                {
                    Cleanup();
                    just_finished_ = true;
                }
            }
        }
    }
}
