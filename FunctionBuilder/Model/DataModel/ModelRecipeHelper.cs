using System;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Data.Recipe;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    /// <summary>
    /// Applies a recipe to a formula: from each call of the recipe's function it removes the
    /// "Name=Value" arguments the recipe does not name. A recipe of a function that the metadata
    /// does not know changes nothing.
    /// </summary>
    public class ModelRecipeHelper
    {
        private readonly IFbTokenHierarchy _tokenHierarchy;
        private readonly Recipe _recipe;
        private readonly IModelMetadataHelper _metadataHelper;

        public ModelRecipeHelper(IFbTokenHierarchy tokenHierarchy, Recipe recipe, IModelMetadataHelper metadataHelper)
        {
            _tokenHierarchy = tokenHierarchy;
            _recipe = recipe;
            _metadataHelper = metadataHelper;
        }

        public void ApplyRecipeToTokenHierarchy()
        {
            if (!_metadataHelper.Metadata.TryGetFunctionMetadata(_recipe.FunctionId, out _, false))
            {
                return;
            }

            var functions = _tokenHierarchy.OfType<IFbFunctionToken>()
                .Where(f => string.Equals(f.FunctionId, _recipe.FunctionId, StringComparison.InvariantCultureIgnoreCase))
                .ToList();
            foreach (var function in functions)
            {
                var unsupported = function.Parameters
                    .Where(p => p.ParameterId != null && !_recipe.ParameterIds.Contains(p.ParameterId, StringComparer.InvariantCultureIgnoreCase))
                    .ToList();
                unsupported.ForEach(p => function.Children.Remove(p));
            }
        }
    }
}
