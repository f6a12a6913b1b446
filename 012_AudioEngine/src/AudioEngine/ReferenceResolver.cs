/*
 * Exposes a read-only EditAction property that returns a list of TextFileSite items.
 */
using System.Collections.Generic;

namespace AudioEngine {
	public interface ReferenceResolver {
		IList<TextFileSite> EditAction { get; }
	}
}
