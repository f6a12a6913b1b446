using System;
using System.Collections.Generic;
using System.Linq;
using OpenHardwareMonitor.Hardware;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.HardwareMonitorLib;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    /// <summary>
    /// Readers of the console PC's sensors, over the OpenHardwareMonitor stand-in's machine with
    /// hardware the tests attach. The machine is static, so these tests run one at a time.
    /// </summary>
    [Collection("OpenHardwareMonitor machine")]
    public class HardwareMonitorTests : IDisposable
    {
        public void Dispose()
        {
            Machine.DetachAll();
        }

        private static Computer OpenComputer()
        {
            var computer = new Computer { MainboardEnabled = true, CPUEnabled = true };
            computer.Open();
            computer.Accept(new UpdateVisitor());
            return computer;
        }

        private static List<MsgEventArgs> Watch(FppTemperatureSensorReader reader)
        {
            var messages = new List<MsgEventArgs>();
            reader.m_messageEventHandler += (s, e) => messages.Add(e);
            return messages;
        }

        [Fact]
        public void HotCpuGivesAnErrorStatusMessage()
        {
            var cpu = new Hardware("CPU", HardwareType.CPU);
            cpu.AddSensor("CPU Package", SensorType.Temperature, 100f);
            Machine.Attach(cpu);
            var reader = new FppTemperatureSensorReader(85, 93);
            var messages = Watch(reader);

            reader.FindSensorsAndAdd(OpenComputer());
            reader.Update();

            var message = Assert.Single(messages);
            Assert.IsType<ErrorMsgEventArgs>(message);
            Assert.Equal("FPP temperature is very high", message.Message);
        }

        [Fact]
        public void NormalTemperatureIsNotReportedUntilItRecovers()
        {
            var cpu = new Hardware("CPU", HardwareType.CPU);
            var sensor = cpu.AddSensor("CPU Package", SensorType.Temperature, 50f);
            Machine.Attach(cpu);
            var reader = new FppTemperatureSensorReader(85, 93);
            var messages = Watch(reader);
            reader.FindSensorsAndAdd(OpenComputer());

            reader.Update();
            Assert.Empty(messages);

            sensor.Value = 100f;
            reader.Update();
            sensor.Value = 50f;
            reader.Update();

            Assert.Equal(new[] { "FPP temperature is very high", "FPP temperature is normal" }, messages.Select(m => m.Message));
        }

        [Fact]
        public void ReaderBindsOnlyToSensorsOfItsHardwareTypeAndName()
        {
            var superIo = new Hardware("Nuvoton", HardwareType.SuperIO);
            var fan1 = superIo.AddSensor("Fan #1", SensorType.Fan, 1200f);
            superIo.AddSensor("Fan #2", SensorType.Fan, 1100f);
            superIo.AddSensor("Fan #1", SensorType.Voltage, 3.3f);
            var cpu = new Hardware("CPU", HardwareType.CPU);
            cpu.AddSensor("Fan #1", SensorType.Fan, 900f);
            Machine.Attach(superIo);
            Machine.Attach(cpu);
            var reader = new FanspeedSensorReader("Fan #1");

            reader.FindSensorsAndAdd(OpenComputer());

            Assert.Same(fan1, Assert.Single(reader.Sensors));
        }

        [Fact]
        public void RefreshReachesSubHardware()
        {
            var board = new Hardware("Board", HardwareType.Mainboard);
            var superIo = new Hardware("Nuvoton", HardwareType.SuperIO);
            board.AddSubHardware(superIo);
            Machine.Attach(board);

            OpenComputer();

            Assert.Equal(1, board.UpdateCount);
            Assert.Equal(1, superIo.UpdateCount);
        }

        [Fact]
        public void HighValueLevelsAreStrictAtTheThresholds()
        {
            var levels = new HighValueNotificationLevels(85, 93);
            Assert.Equal(NotificationSeverity.Normal, levels.Severity(85f));
            Assert.Equal(NotificationSeverity.Warning, levels.Severity(85.5f));
            Assert.Equal(NotificationSeverity.Warning, levels.Severity(93f));
            Assert.Equal(NotificationSeverity.Error, levels.Severity(93.5f));
        }

        [Fact]
        public void AFrameAfterAMixedFrameIsStillCombined()
        {
            var levels = new HighValueNotificationLevels(85, 93);
            var filter = new FrameNotificationFilter(FrameOperation.Max);

            filter.InputValue(false, new SensorReading(SensorType.Temperature, levels, 50f, NotificationSeverity.Normal));
            Assert.Null(filter.InputValue(true, new SensorReading(SensorType.Fan, levels, 1200f, NotificationSeverity.Normal)));

            filter.InputValue(false, new SensorReading(SensorType.Temperature, levels, 50f, NotificationSeverity.Normal));
            var reading = filter.InputValue(true, new SensorReading(SensorType.Temperature, levels, 100f, NotificationSeverity.Normal));

            Assert.Equal(100f, reading.Value);
            Assert.Equal(NotificationSeverity.Error, reading.Severity);
        }

        [Fact]
        public void AveragingFilterRecoversAfterAnInconsistentFrame()
        {
            var levels = new HighValueNotificationLevels(85, 93);
            var filter = new AveragingNotificationFilter();
            filter.InputValue(false, new SensorReading(SensorType.Temperature, levels, 50f, NotificationSeverity.Normal));
            Assert.Null(filter.InputValue(true, new SensorReading(SensorType.Fan, levels, 50f, NotificationSeverity.Normal)));

            filter.InputValue(false, new SensorReading(SensorType.Temperature, levels, 40f, NotificationSeverity.Normal));
            var average = filter.InputValue(true, new SensorReading(SensorType.Temperature, levels, 60f, NotificationSeverity.Normal));

            Assert.Equal(50f, average.Value);
        }

        [Fact]
        public void SensorWithoutValueGivesNoReading()
        {
            var cpu = new Hardware("CPU", HardwareType.CPU);
            cpu.AddSensor("CPU Package", SensorType.Temperature, null);
            Machine.Attach(cpu);
            var reader = new FppTemperatureSensorReader(85, 93);
            reader.FindSensorsAndAdd(OpenComputer());

            Assert.Null(Assert.Single(reader.GetCurrentReadings()));
        }
    }
}
