using System;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using UnityEngine;
using UnityEngine.Networking;
using ValnoDor;

namespace SimpleJSON {
	[GeneratedCode("simple-json", "1.0.0")]
	[SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes", Justification="Needs to be a single file for easy sharing.")]
	public interface IJsonSerializerStrategy {
		bool TrySerializeNonPrimitiveObject(object input, out object output);
		object DeserializeObject(object value, Type type);
	}

	public enum NullValueHandling {
		Include,
		Ignore,
	}
}
