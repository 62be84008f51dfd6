namespace ChallengeSystem
{
    public interface IChallenge
    {
        string Id { get; }
        string World { get; }

        void Initialize();
        void Update();
        void OnRestart();
        void Cleanup();
    }
}
