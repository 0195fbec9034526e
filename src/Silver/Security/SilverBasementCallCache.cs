using System.Xml;
using Silver.BusinessEntities;
using Silver.Core;

namespace Silver.Security
{
    /// <summary>
    /// The result of one basement call (a server function evaluated for a domain), kept for reuse.
    /// </summary>
    [Serializable]
    public class SilverBasementCallCacheItem
    {
        public string Name { get; set; }

        /// <summary>
        /// The function text that was evaluated.
        /// </summary>
        public string Query { get; set; }

        /// <summary>
        /// The domain, identifier and parameter values the query ran with, as text joined by "|".
        /// </summary>
        public string Parameters { get; set; } = "";

        public object Value { get; set; }

        /// <summary>
        /// False when the call could not be evaluated.
        /// </summary>
        public bool Valid { get; set; }

        public Errors Errors { get; set; } = new Errors();
    }

    /// <summary>
    /// The basement-call results of a controller.
    /// </summary>
    public class SilverBasementCallCache : List<SilverBasementCallCacheItem>
    {
        /// <summary>
        /// Evaluates a function (ValueEvaluator's string form of a basement call) for the entity
        /// with the session's security properties, keeping the result here; its item is moved to
        /// the front, so that Find by Query gives the item of this call. Null when the text is not
        /// a function or the call failed.
        /// </summary>
        public object GetValue(string function, XmlDocument settingsDocument, BusinessEntityProperties securityProperties, IBusinessEntity businessEntity, string domain, string identifier, string solutionName)
        {
            ValueEvaluatorContext context = new ValueEvaluatorContext(settingsDocument, solutionName, domain, identifier, securityProperties, null, null);
            context.BusinessEntity = businessEntity;
            context.SolutionConfiguration = businessEntity != null ? businessEntity.SolutionConfiguration : null;
            context.EntityBasementCallCache = context.GlobalBasementCallCache = this;
            ValueEvaluator evaluator = new ValueEvaluator(context);
            if (!evaluator.EvaluateBasementCall(function, domain, identifier)) return null;
            Remove(evaluator.CacheItem);
            Insert(0, evaluator.CacheItem);
            return evaluator.Value;
        }
    }
}
