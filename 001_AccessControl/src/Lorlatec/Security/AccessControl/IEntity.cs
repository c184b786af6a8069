/*
 * Contract: a decimal ID, data-source add, delete, update and lookup by ID.
 */
namespace Lorlatec.Security.AccessControl
{
	public interface IEntity
	{
		decimal EntityId { get; }
		void AddToDataSource();
		void DeleteFromDataSource();
		void UpdateInDataSource();
		IEntity GetById(decimal Id);
	}
}
