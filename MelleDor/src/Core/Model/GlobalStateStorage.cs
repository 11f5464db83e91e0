/*
 * Holds a single string value under an integer primary key, so each piece of global state is one
 * row addressed by its Id.
 */
using System.Json;
using System.Xml.Serialization;
using SQLite;
using MelleDor.BL.Contracts;

namespace MelleDor.Core.Model
{
    public class GlobalStateStorage : IBusinessEntity
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Value { get; set; }

        public GlobalStateStorage() { }

        public GlobalStateStorage(int id, string value)
        {
            Id = id;
            Value = value;
        }
    }

}
