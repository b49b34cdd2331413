/*
 * Holds a formula's top-level tokens and enumerates the whole tree depth first, each token before
 * its children; Errors and GetFirstFbFunctionToken filter that walk.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Enumerations;

namespace Talrotro.FunctionBuilder.Model.DataModel
{
    public class FbTokenHierarchy : IFbTokenHierarchy
    {
        public HostingAppEnum Host { get; set; }

        public IList<IFbToken> Children { get; } = new List<IFbToken>();

        /// <summary>
        /// Computed on each read, so it sees tokens added since and finds errors at any depth.
        /// </summary>
        public IEnumerable<IFbErrorToken> Errors => this.OfType<IFbErrorToken>();

        public IFbFunctionToken GetFirstFbFunctionToken()
        {
            // An outer call precedes one nested in its arguments, so for "A(B(1))" this is A; null
            // when there is none.
            return this.OfType<IFbFunctionToken>().FirstOrDefault();
        }

        public IEnumerator<IFbToken> GetEnumerator()
        {
            return DepthFirst(Children).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static IEnumerable<IFbToken> DepthFirst(IEnumerable<IFbToken> tokens)
        {
            foreach (var token in tokens)
            {
                yield return token;
                foreach (var child in DepthFirst(token.Children))
                {
                    yield return child;
                }
            }
        }
    }
}
