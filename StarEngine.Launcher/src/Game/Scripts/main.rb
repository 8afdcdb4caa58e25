# The game: StarEngine::run calls update once a frame until the game ends.
class Game
  def title
    'Star Engine'
  end

  def fps
    60
  end

  def update
    StarEngine::terminate if StarEngine::pressed_keyboard_keys(1, -1, -1).include?(:Escape)
  end
end

StarEngine::run(Game.new)
