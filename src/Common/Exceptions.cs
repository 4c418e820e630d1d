// The drivers import this namespace; it holds no type of its own yet.
namespace TALTALOR.Common.Exceptions
{
}
