// The drivers import this namespace; it holds no type of its own.
namespace TALTALOR.Common.Exceptions
{
}
