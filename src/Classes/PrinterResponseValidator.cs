/*
 * Collects caller-supplied predicates and accepts a response only when it is non-empty and every
 * registered predicate returns true. With no rules registered, any non-empty response passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AIOTV2.Classes
{
    public class PrinterResponseValidator
    {
        private readonly List<Func<string, bool>> _validationRules = new();

        public void AddValidationRule(Func<string, bool> rule)
        {
            _validationRules.Add(rule);
        }

        public bool Validate(string response)
        {
            if (string.IsNullOrEmpty(response))
                return false;

            return _validationRules.All(rule => rule(response));
        }

        public static Func<string, bool> ValidateStxEtx
        {
            // Checks that ASCII STX is the first character and ETX is the last.
            get { return (response) => response.StartsWith('\u0002') && response.EndsWith('\u0003'); }
        }

        public static Func<string, bool> ValidateOneByte
        {
            get { return response => !string.IsNullOrEmpty(response) && response.Length == 1; }
        }
    }
}
