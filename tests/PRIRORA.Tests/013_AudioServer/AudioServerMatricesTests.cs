using System;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The centre section's matrices (Matrices): BuildForm takes a matrix number, as the constructor
    /// stores matrix N at N minus the first matrix number.
    /// </summary>
    public class AudioServerMatricesTests
    {
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        [Fact]
        public void BuildForm_returns_the_matrix_stored_for_each_number()
        {
            Assembly audioServer = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly;
            Type type = audioServer.GetType("PRIRORA.AudioServer.CentreSectionLib.Matrices", true);
            Type matrixType = audioServer.GetType("PRIRORA.AudioServer.CentreSectionLib.Matrix", true);
            object matrices = FormatterServices.GetUninitializedObject(type);
            Array stored = Array.CreateInstance(matrixType, 3);
            for (int i = 0; i < stored.Length; i++)
                stored.SetValue(FormatterServices.GetUninitializedObject(matrixType), i);
            type.GetField("matrices", Instance).SetValue(matrices, stored);
            int first = AssignerRegularityHelper.Min(AssignerRegularity.PerMatrix);

            for (int i = 0; i < stored.Length; i++)
                Assert.Same(stored.GetValue(i), type.GetMethod("BuildForm").Invoke(matrices, new object[] { first + i }));
        }
    }
}
