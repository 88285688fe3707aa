/*
 * Checks that each of four display-change exception types derives from ScreenException and
 * survives a BinaryFormatter round trip with its exact type, message and inner exception intact.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Helpers.Windows;
using Xunit;

namespace Tests
{
	public class ScreenExceptionTests
	{
		[Theory]
		[InlineData(typeof(BadDualViewException))]
		[InlineData(typeof(BadFlagsException))]
		[InlineData(typeof(BadModeException))]
		[InlineData(typeof(NotUpdatedException))]
		public void DisplayChangeErrorsAreScreenExceptionsThatSerialize(Type type)
		{
			// Activator picks the (string, Exception) constructor, so each listed type must
			// declare one.
			Exception original = (Exception)Activator.CreateInstance(type, "failed", new InvalidOperationException("inner"));
			BinaryFormatter formatter = new BinaryFormatter();
			using (MemoryStream stream = new MemoryStream())
			{
				formatter.Serialize(stream, original);
				// Without rewinding, Deserialize would start reading at the end of the stream.
				stream.Position = 0;
				Exception copy = (Exception)formatter.Deserialize(stream);
				Assert.IsAssignableFrom<ScreenException>(copy);
				Assert.IsType(type, copy);
				Assert.Equal("failed", copy.Message);
				Assert.Equal("inner", copy.InnerException.Message);
			}
		}
	}
}
