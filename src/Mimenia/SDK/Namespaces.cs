// The SDK's namespaces that the scripts name in their usings (UIFeedBase, UIProduceInterface,
// NeedPeopleMessages) without using anything of them.
namespace Mimenia.SDK.Extensions { }
namespace Mimenia.SDK.Logger { }
namespace Mimenia.SDK.Naming { }
namespace Mimenia.SDK.AudioSystem { }
namespace Mimenia.PoolingSystem { }
