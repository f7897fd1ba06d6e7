/*
 * Turns the XML text a device sends into a DeviceInfoGrid. ParseData parses the text into an
 * XmlDocument, saves it into a memory stream, deserializes that stream as DeviceDetails with
 * XmlSerializer, and then copies every field into a new DeviceInfoGrid. Both objects are held in
 * fields, so a call that throws returns the grid from the last successful call, or the empty one
 * the constructor made.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace VeltaLio.Tools.RemoteControl.DeviceInformation
{
    /// <summary>
    /// Holds information about the device.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// Device details.
        /// </summary>
        private DeviceDetails deviceDetails;

        /// <summary>
        /// Device information in DeviceInfoGrid format.
        /// </summary>
        private DeviceInfoGrid deviceInfoGrid;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfo"/> class.
        /// </summary>
        public DeviceInfo()
        {
            // Starting with empty objects means ParseData returns a non-null grid even if the
            // first call fails.
            deviceDetails = new DeviceDetails();
            deviceInfoGrid = new DeviceInfoGrid();
        }

        /// <summary>
        /// Parse the data coming back from the device.
        /// </summary>
        /// <param name="data">XML text sent by the device.</param>
        /// <returns>The device information in grid format.</returns>
        public DeviceInfoGrid ParseData(string data)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading cannot fetch external DTDs or entities referenced by
                // the text.
                doc.XmlResolver = null;

                using (MemoryStream stream = new MemoryStream())
                {
                    doc.LoadXml(data);
                    // The parsed document is written back out so the serializer can read it as a
                    // stream.
                    doc.Save(stream);
                    // Rewinds after Save; without this, Deserialize would start reading at the end
                    // of the stream.
                    stream.Position = 0;
                    // The serializer expects a DeviceDetails root element. Child elements missing
                    // from the text keep the class defaults: empty strings, zero, and true for
                    // IsSmartphone.
                    XmlSerializer serializer = new XmlSerializer(typeof(DeviceDetails));
                    deviceDetails = (DeviceDetails)serializer.Deserialize(stream);
                    // A fresh grid is built on each successful parse, so no values from an earlier
                    // device carry over.
                    deviceInfoGrid = new DeviceInfoGrid();
                    deviceInfoGrid.AvailableMemory = deviceDetails.AvailableMemory;
                    deviceInfoGrid.AvailablePhysicalSize = deviceDetails.AvailablePhysicalSize;
                    deviceInfoGrid.BatteryLevel = deviceDetails.BatteryLevel;
                    deviceInfoGrid.Build = deviceDetails.Build;
                    deviceInfoGrid.BuildMajor = deviceDetails.BuildMajor;
                    deviceInfoGrid.BuildMinor = deviceDetails.BuildMinor;
                    deviceInfoGrid.CpuUsage = deviceDetails.CpuUsage;
                    deviceInfoGrid.Imei = deviceDetails.Imei;
                    deviceInfoGrid.Imsi = deviceDetails.Imsi;
                    deviceInfoGrid.IsPocketPC = deviceDetails.IsPocketPC;
                    deviceInfoGrid.IsSmartPhone = deviceDetails.IsSmartphone;
                    deviceInfoGrid.IsStoragePresent = deviceDetails.IsStoragePresent;
                    deviceInfoGrid.Manufacturer = deviceDetails.Manufacturer;
                    // One of two copies where the names differ: OperatorName becomes Operator, and
                    // IsSmartphone becomes IsSmartPhone.
                    deviceInfoGrid.Operator = deviceDetails.OperatorName;
                    deviceInfoGrid.Platform = deviceDetails.Platform;
                    deviceInfoGrid.PlatformName = deviceDetails.PlatformName;
                    deviceInfoGrid.PlatformType = deviceDetails.PlatformType;
                    deviceInfoGrid.ProcessorCount = deviceDetails.ProcessorCount;
                    deviceInfoGrid.ProcessorName = deviceDetails.ProcessorName;
                    deviceInfoGrid.ProcessorType = deviceDetails.ProcessorType;
                    deviceInfoGrid.Revision = deviceDetails.Revision;
                    deviceInfoGrid.SerialNumber = deviceDetails.SerialNumber;
                    deviceInfoGrid.TotalPhysicalSize = deviceDetails.TotalPhysicalSize;
                    deviceInfoGrid.TotalStorage = deviceDetails.TotalStorage;
                    deviceInfoGrid.UsedSize = deviceDetails.UsedSize;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
            }

            return deviceInfoGrid;
        }
    }
}
