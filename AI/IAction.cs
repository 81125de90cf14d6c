/*
 * Behaviour an AIPlayer scores each frame; its highest positive Evaluate result runs Update.
 */
namespace AI
{
	public interface IAction
	{
		float Evaluate(AIPlayerInput input);
		void Activate();
		void Deactivate();

		void Update(float deltaTime, AIPlayerInput input, AIPlayerOutput output);
		void DebugRender();
		void Release();
	}
}
