/*
 * Reads code, message and exception from the nested "error" object of a JSON object.
 */
using System;
using System.Linq;
using System.Json;

namespace MelleDor.Core.Model {
	public class JsonError {

		public int Code { get; set; }
		public string Message { get; set; }
		public string Exception { get; set; }

		public JsonError ()
		{
		}

		public JsonError(JsonObject obj) {
			try {

				// Every field goes through obj["error"]; any failure reading it is logged and the
				// fields not yet read keep their defaults.
				if (obj ["error"].ContainsKey ("code")) {
					Code = (int)obj ["error"] ["code"];
				}
				if (obj ["error"].ContainsKey ("message")) {
					Message = (string)obj ["error"]["message"];
				}
				if (obj ["error"].ContainsKey ("exception")) {
					Exception = (string)obj ["error"]["exception"];
				}
			} catch (Exception e) {
				Console.WriteLine ("[EXCEPTION] Creating JsonError from JSON: "+e.Message);
				Console.WriteLine (e.StackTrace);
			}
		}

	}
}
