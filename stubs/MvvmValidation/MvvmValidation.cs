// Stand-in for the MvvmValidation package: a view model adds rules per target, and ValidateAll
// runs every rule and collects the failing ones as errors.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MvvmValidation
{
    public class RuleResult
    {
        /// <summary>
        /// IsValid and ErrorText are internal in this stub, while the library's RuleResult exposes
        /// IsValid publicly and keeps a list of errors instead of one text.
        /// </summary>
        internal bool IsValid { get; private set; }
        internal string ErrorText { get; private set; }

        public static RuleResult Valid()
        {
            return new RuleResult { IsValid = true };
        }

        public static RuleResult Invalid(string error)
        {
            return new RuleResult { IsValid = false, ErrorText = error };
        }

        public static RuleResult Assert(bool rule, string errorMessage)
        {
            return rule ? Valid() : Invalid(errorMessage);
        }
    }

    public class ValidationError
    {
        public ValidationError(object target, string errorText)
        {
            Target = target;
            ErrorText = errorText;
        }

        public object Target { get; }
        public string ErrorText { get; }

        public override string ToString()
        {
            return ErrorText;
        }
    }

    public class ValidationErrorCollection : Collection<ValidationError>
    {
    }

    public class ValidationResult
    {
        public ValidationErrorCollection ErrorList { get; } = new ValidationErrorCollection();

        public bool IsValid => ErrorList.Count == 0;

        /// <summary>The error texts, one a line.</summary>
        public override string ToString()
        {
            return string.Join(Environment.NewLine, ErrorList.Select(e => e.ErrorText));
        }
    }

    public class ValidationHelper
    {
        private readonly List<KeyValuePair<object, Func<RuleResult>>> _rules = new List<KeyValuePair<object, Func<RuleResult>>>();

        public void AddRule(object target, Func<RuleResult> validateDelegate)
        {
            _rules.Add(new KeyValuePair<object, Func<RuleResult>>(target, validateDelegate));
        }

        /// <summary>Runs the rules in the order they were added.</summary>
        public ValidationResult ValidateAll()
        {
            var result = new ValidationResult();
            foreach (var rule in _rules)
            {
                var ruleResult = rule.Value();
                if (!ruleResult.IsValid)
                {
                    result.ErrorList.Add(new ValidationError(rule.Key, ruleResult.ErrorText));
                }
            }
            return result;
        }
    }
}
