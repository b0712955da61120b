/*
 * Plain data classes that nest into one tree describing a printer's configuration. A PrinterConfig
 * holds lists of commands, settings and tools. Settings hold groups, fields and commands, and
 * groups, fields and functions nest further fields, commands and dependency lists. None of the
 * classes has logic, so rules for reading a dependency or a value list live in the code that
 * consumes them. PrinterConfig is the only class here marked with a LiteDB BsonId; the rest are
 * embedded inside it.
 */
using LiteDB;
using System.Collections.Generic;
using log4net;

namespace AIOTV2.Models
{
    /// <summary>
    /// Holds a model name and a series name, plus an Error string that stands apart from the pair.
    /// </summary>
    public class PrinterModelSeries
    {
        public string? PrinterModel { get; set; }
        public string? PrinterSeries { get; set; }
        public string? Error { get; set; }
    }

    public class PrinterConfig
    {
        /// <summary>
        /// BsonId makes this the LiteDB document key; being nullable, a config built in memory can
        /// exist without one.
        /// </summary>
        [BsonId]
        public ObjectId? Id { get; set; }
        public string? model { get; set; }
        public string? firmware { get; set; }
        public string? series { get; set; }
        /// <summary>
        /// All three lists are nullable and have no initializer, so readers must handle null as
        /// well as empty.
        /// </summary>
        public List<Command>? commands { get; set; }
        public List<Settings>? settings { get; set; }
        public List<Tools>? tools { get; set; }
    }

    public class Command
    {
        public string? name { get; set; }
        public string? description { get; set; }
        public string? command { get; set; }
        public string? identifier { get; set; }
        public string? interfaceType { get; set; }
        /// <summary>
        /// Parameters to send and parameters expected back, each a plain name/value string pair.
        /// </summary>
        public List<SendParam>? sendparams { get; set; }
        public List<ReceivedParam>? recvparams { get; set; }
    }

    /// <summary>
    /// Both members are dynamic, so their shape is decided at run time and any member access on
    /// them is checked only then.
    /// </summary>
    public class ShowMenuCommand
    {
        public dynamic commands { get; set; }
        public dynamic showIf { get; set; }
    }

    public class SendParam
    {
        public string? name { get; set; }
        public string? value { get; set; }
    }

    public class ReceivedParam
    {
        public string? name { get; set; }
        public string? value { get; set; }
    }

    public class Settings
    {

        /// <summary>
        /// These properties are declared without ?, yet there is no initializer, so they still
        /// start as null until set.
        /// </summary>
        public string name { get; set; }
        public string display { get; set; }
        public string description { get; set; }
        public string accessLevel { get; set; }
        public List<Group> groups { get; set; }
        public List<Command>? commands { get; set; }
        public List<Field>? fields { get; set; }
        public List<Dependency>? dependencies { get; set; }
        public ShowMenuCommand? showMenuCommand { get; set; }
    }

    public class Field
    {
        public string? name { get; set; }
        public bool visible { get; set; }
        public bool displayReadOnly { get; set; }
        public bool encryptRequired { get; set; }
        public bool rebootRequired { get; set; }
        /// <summary>
        /// autoReboot and acceptsDecimal are bool?, so each has three states: true, false and not
        /// given.
        /// </summary>
        public bool? autoReboot { get; set; }
        public bool? acceptsDecimal { get; set; }
        public string? disableValue { get; set; }
        /// <summary>
        /// min, max and rowOrder are decimals that default to 0 when absent, so a missing limit
        /// cannot be told apart from a limit of 0.
        /// </summary>
        public decimal min { get; set; }
        public decimal max { get; set; }
        public decimal rowOrder { get; set; }
        public string? languageCode { get; set; }
        public string? accessLevel { get; set; }
        public List<Value>? values { get; set; }
        public List<DependentValues>? dependentValues { get; set; }
        public List<Group>? groups { get; set; }
        public List<Dependency>? dependencies { get; set; }
        public List<Command>? commands { get; set; }
        /// <summary>
        /// minLen and maxLen also default to 0 when not supplied.
        /// </summary>
        public int minLen { get; set; }
        public int maxLen { get; set; }
        public string? action { get; set; }
        public string? validationType { get; set; }
        public string? customArgs { get; set; }
        public string? unit { get; set; }
        public string? customUnit { get; set; }
        public string? combinedFields { get; set; }
        public string? identifier { get; set; }
        /// <summary>
        /// Fields can contain further fields here, so the structure is recursive and a walker must
        /// stop at null lists.
        /// </summary>
        public List<Field>? modalFields { get; set; }
        public string? setMultiCommands { get; set; }

        public List<Command>? buttonAction { get; set; }
        public bool? requirePrinterAuthentication { get; set; }
    }

    public class Min
    {
        public decimal value { get; set; }
        public List<Dependency>? dependencies { get; set; }
    }

    public class Dependency
    {
        public string? fieldName { get; set; }
        public string? value { get; set; }
        public string? action { get; set; }
        public decimal? min { get; set; }
        public decimal? max { get; set; }
        public string? identifier { get; set; }
        /// <summary>
        /// A dependency can hold child dependencies to any depth; the tree ends where this list is
        /// null.
        /// </summary>
        public List<Dependency>? dependencies { get; set; }
    }

    public class DependencyChecker
    {
        public string? check { get; set; }
        public string? property { get; set; }
        public string? value { get; set; }
    }

    public class Group
    {
        public string? name { get; set; }
        public string? display { get; set; }
        public string? description { get; set; }
        public string? type { get; set; }
        public string? accessLevel { get; set; }
        public List<Field>? fields { get; set; }
        public List<Command>? commands { get; set; }
        public List<Dependency>? dependencies { get; set; }
        public SubGroup? subGroup { get; set; }
        public List<Function>? functions { get; set; }
    }

    public class SubGroup
    {
        public string? name { get; set; }
        public string? display { get; set; }
        public string? type { get; set; }
        /// <summary>
        /// Each SubGroup holds at most one child, forming a single chain rather than a tree.
        /// </summary>
        public SubGroup? subGroup { get; set; }
    }

    public class Value
    {
        public string? name { get; set; }
        public string? display { get; set; }
        public List<Dependency>? dependencies { get; set; }
    }

    public class ValueGroup
    {
        public string? name { get; set; }
        public string? display { get; set; }
    }

    public class DependentValues
    {
        /// <summary>
        /// Pairs a list of checkers with the value groups tied to them.
        /// </summary>
        public List<DependencyChecker>? dependencyChecker { get; set; }
        public List<ValueGroup>? valueGroup { get; set; }
    }

    public class EnumList
    {
        public string? display { get; set; }
        public string? value { get; set; }
    }

    public class Tools
    {
        public string? name { get; set; }
        public string? display { get; set; }
        public List<Function>? functions { get; set; }
        public List<Command>? commands { get; set; }
    }

    public class Function
    {
        public string? name { get; set; }
        public string? display { get; set; }
        public string? action { get; set; }
        /// <summary>
        /// args is dynamic, so its contents are not checked at compile time.
        /// </summary>
        public dynamic? args { get; set; }
        public bool visible { get; set; }
        public decimal rowOrder { get; set; }
        public List<Command>? commands { get; set; }
        public List<Field>? fields { get; set; }
        public List<Dependency>? dependencies { get; set; }
    }

}
