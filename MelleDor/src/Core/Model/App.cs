/*
 * Describes an app entry with a store link, stored as a SQLite row keyed by Id.
 */
using MelleDor.BL.Contracts;
using System.Json;
using SQLite;
using System;

namespace MelleDor.Core.Model
{
	public class App : IBusinessEntity
	{
		[PrimaryKey]
		public int Id { get; set; }

		public string Name { get; set; }

		public AppType Type { get; set; }

		public string StoreURL { get; set; }

		public App()
		{

		}

		public App(JsonObject obj)
		{
			Id = (int)obj["Id"];
			Name = (string)obj["Name"];
			StoreURL = (string)obj["StoreURL"];

			if (obj.Keys.Contains("Type"))
			{
				// Type is parsed case-insensitively; without the key it keeps the enum's default
				// value.
				Type = (AppType)Enum.Parse(typeof(AppType), (string)obj["Type"], true);
			}
		}
	}
}
